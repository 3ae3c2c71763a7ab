using System;
using System.Reflection;

namespace Aoc
{
	/// <summary>
	/// Base of the program's application class.
	/// </summary>
	public class App
	{
		public static string ProgVer { get { return Assembly.GetEntryAssembly().GetName().Version.ToString(); } }
	}

	/// <summary>
	/// An exception made from its message: throw (E)"text".
	/// </summary>
	public class E : Exception
	{
		public E( string message ) : base( message ) { }

		public static explicit operator E( string message ) { return new E( message ); }
	}
}
