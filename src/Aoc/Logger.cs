using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Aoc
{
	/// <summary>
	/// Log lines go to the console and, once Init is called, to one file a day named by program
	/// and date in the folder where the program started.
	/// </summary>
	public static class Logger
	{
		public enum RenameType { Date }

		public static SourceLevels FileVerbosity = SourceLevels.Verbose;
		public static SourceLevels ScreenVerbosity = SourceLevels.Information;

		static string dir_;
		static string prog_;
		static readonly object sync_ = new object();

		public static void Init( RenameType rename, bool append )
		{
			dir_ = Directory.GetCurrentDirectory();
			prog_ = Assembly.GetEntryAssembly().GetName().Name;
			if( !append )
				File.Delete( FileName() );
		}

		static string FileName()
		{
			return Path.Combine( dir_, string.Format( "{0}_{1:yyyyMMdd}.log", prog_, DateTime.Now ) );
		}

		/// <summary>
		/// The text is formatted only when args are given, so a text holding braces can be passed alone.
		/// </summary>
		static void Write( TraceEventType type, string fmt, object[] args )
		{
			string msg = ( args != null && args.Length > 0 ) ? string.Format( fmt, args ) : fmt;
			lock( sync_ ) {
				if( ( (int)ScreenVerbosity & (int)type ) != 0 )
					Console.WriteLine( msg );
				if( dir_ != null && ( (int)FileVerbosity & (int)type ) != 0 )
					File.AppendAllText( FileName(), string.Format( "{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, type, msg, Environment.NewLine ) );
			}
		}

		public static void WriteInfo( string fmt, params object[] args ) { Write( TraceEventType.Information, fmt, args ); }
		public static void WriteWarning( string fmt, params object[] args ) { Write( TraceEventType.Warning, fmt, args ); }
		public static void WriteError( string fmt, params object[] args ) { Write( TraceEventType.Error, fmt, args ); }
	}
}
