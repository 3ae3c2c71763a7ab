/*
 * Entry point of the sync tool. It parses the command-line options, sets up logging and an
 * unhandled-exception logger, builds a DbSyncContext from -url and the optional -listen value, and
 * then hands control to DBSync.Run. With -last it instead asks the sync service for its newest
 * package, writes that id to aocday.pkg and exits with the id as the process exit code. -h prints
 * the usage text and exits before anything else is set up.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;

using Aoc;

using Solvelin.DailySync.Commands;

namespace AocDaySync
{
	public class AocDaySyncApp : Aoc.App
	{
		public static int Interval;
		public static Uri Uri;

		/// <summary>
		/// Never returns: after the help text is printed, the process ends with exit code -1.
		/// </summary>
		static void USAGE()
		{
			Console.WriteLine( @"USAGE: aocdaysync [options]
DESCRIPTION
Update aocday database from a-online 

PARAMETERS
-url         url to daily update package source - solvelin or proxy aocdaysync
             the default is solvelin distribution center: dist.example

             solvelin distribution center:  solvelin://ADDRESS 
             proxy : proxy://ADDRESS:PORT

-proxy       proxy mode  
             when this option is not specified it means that current aocdaysync
             is updating database 
-listen      (optional) proxy server listen port (default:7777)
-interval    fetch interval in minutes (default = 5 minutes)
-h           print this help

EXAMPLES
1) Direct connection to AOC webservice: aocdaysync.exe -url solvelin://dist.example 
2) Connect through a proxy server: aocdaysync.exe -url proxy://203.0.113.1:7777
3) Proxy connecting to AOC webservice: aocdaysync.exe -proxy -url solvelin://dist.example


          **DB**
            |            
   +===================================================+
   + -url proxy://203.0.113.1:7777                     +
   +===================================================+
            |
            |
   +===================================================+
   + -url solvelin://dist.example -listen localhost:7777     +
   +===================================================+
            |
            |
        *** SOLVELIN ***


" );
	
			Environment.Exit( -1 );
		}

		static void Main( string[] args )
		{
			Args.ProcessOptions( args, "-h :b; -proxy :b; -url :s; -listen :s; -last :b; -debug_parse :s; " );

			if( Args.bopt("-h") )
				USAGE();

			AppDomain.CurrentDomain.UnhandledException +=new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

			// Logging is set up before the -last branch because that branch logs its failures. The
			// log file gets verbose output, while the console shows information and above.
			Logger.Init(Logger.RenameType.Date, true);
			Logger.FileVerbosity = SourceLevels.Verbose;
			Logger.ScreenVerbosity = SourceLevels.Information;

			// When -listen is absent this stays null, and the null is passed to the context as it
			// is.
			string listenuri = null;
			if (Args.Opt.ContainsKey("-listen"))
				listenuri = Args.Opt["-listen"];
			
			DbSyncContext context = new DbSyncContext( Args.Opt["-url"], 
				listenuri );

			if (Args.Opt.ContainsKey("-last"))
			{
				// The old file is deleted first so that a failed request leaves no stale id
				// behind.
				string last = "aocday.pkg";
				if (File.Exists(last))
					File.Delete(last);
				int lastid = -1;
				var serv = DBSync.FactorySyncService(context);
				
				try
				{
					lastid = serv.GetLastPackage().UpdateId;
					File.WriteAllText(last, lastid.ToString());
				}
				catch (Exception ex)
				{
					Logger.WriteError("fail to get last package (error: {0})", ex.Message);					
				}

				// The exit code is the package id, or -1 if GetLastPackage threw. If only the file
				// write failed, the id is still the exit code.
				Environment.Exit(lastid);
			}

			Logger.WriteInfo( "START: ver:{0}", App.ProgVer );
			Logger.WriteInfo( "ARGS: " + string.Join( " ", args ) );

			DBSync daysync = new DBSync(context);
			daysync.Run();
		}

		static int WriteLastPackage()
		{
			return -1;
		}



		static void CurrentDomain_UnhandledException( object sender, UnhandledExceptionEventArgs e )
		{
			Aoc.Logger.WriteError( "AocDaySync terminated unexpectedly" );
			var ex = e.ExceptionObject as Exception;
			Aoc.Logger.WriteError( ex.Message );
			Aoc.Logger.WriteError( ex.StackTrace );
			throw ex;
		}

		public static void LogError( Exception ex, string fmt, params object[] args )
		{
			Logger.WriteError( fmt, args );
			Logger.WriteError( ex.ToString() );
		}
	}

}
