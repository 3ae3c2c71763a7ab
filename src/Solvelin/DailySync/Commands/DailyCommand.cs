/*
 * Base command type with a text label and an Execute step, plus a command that copies one file
 * over another and reports failure by returning false instead of throwing.
 */
using System;
using System.IO;

using Aoc;

namespace Solvelin.DailySync.Commands
{
	///////////////////////////////////////////////////////////////////////////////
	//
	// common commands
	//

	public class DailyCommand
	{
		public DailyCommand()
		{
			// The label defaults to the runtime type name. CopyCommand replaces it with its
			// description argument even when that argument is null.
			Description = GetType().Name;
		}

		virtual public string Description { get; set; }
		virtual public bool Execute( object context ) { throw new NotSupportedException(); }
	}

	public class CopyCommand : DailyCommand
	{
		public readonly string Src;
		public readonly string Dst;

		public CopyCommand( string src, string dst, string description = null )
		{
			Src = src;
			Dst = dst;
			Description = description;
		}

		public override bool Execute( object context )
		{
			try {
				File.Copy( Src, Dst, true );
			}
			catch( Exception e ) {
				Aoc.Logger.WriteError( "fail to copy {0} to {1}", Src, Dst );
				Aoc.Logger.WriteError( "Reason: " + e.Message );
				return false;
			}

			return true;
		}
	}
}
