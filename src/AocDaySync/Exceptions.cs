/*
 * Declares the program's exception types. EmptyDataException carries a fixed message and an
 * IsFatal flag, and PackageStabilityException derives from Exception rather than AocDayException.
 */
using System;
using Aoc;
namespace AocDaySync
{
	public class AocDayException : Exception {
		public AocDayException(string msg, Exception inner = null) : base(msg, inner) {}
	}

	public class EmptyDataException : AocDayException {
		public readonly bool IsFatal;
		public EmptyDataException( bool isFatal)
			: base("קריאת נתונים ממסד הנתונים נכשלה") {
			IsFatal = isFatal; 
		}	 
	}
	public class PackageStabilityException : Exception
	{
		public PackageStabilityException() { }
		public PackageStabilityException(string message) : base(message) { }
	}


}
