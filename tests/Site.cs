/*
 * Builds a throwaway folder per test and runs the programs in it under mono. The constructor
 * applies packages.sqlite.sql to each named SQLite database and lists the databases in the
 * connections file. Package zips a script into the package folder, Start launches a process and
 * can wait for its ready line, and Run, Query and Dispose collect results and clean up. Tests run
 * one at a time because Args is static and InDir changes the process's current folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Data.SQLite;
using AocDaySync;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Tests
{
	/// <summary>
	/// A working folder with SQLite databases made from the shipped schema, a 'connections' file,
	/// a package folder served by the distribution-center stand-in, and the program run by mono.
	/// </summary>
	class Site : IDisposable
	{
		public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
		/// <summary>
		/// A new GUID in N form gives each Site its own folder under the temp path; Dispose does
		/// not delete it.
		/// </summary>
		public readonly string Dir = Path.Combine( Path.GetTempPath(), "aocdaysync-tests", Guid.NewGuid().ToString( "N" ) );
		public string Packages { get { return Path.Combine( Dir, "packages" ); } }
		/// <summary>
		/// Taken at construction: StartServer serves on it, and tests that start no server use it
		/// as a port where nothing listens.
		/// </summary>
		public readonly int Port = FreePort();
		readonly List<Process> processes_ = new List<Process>();

		public Site( params string[] databases )
		{
			Directory.CreateDirectory( Packages );
			// The comment line always comes first, so a Site with no databases leaves a file with
			// no connection.
			var lines = new List<string> { "# test databases" };
			foreach( string db in databases ) {
				lines.Add( db + " = " + Connection( db ) );
				using( var conn = new SQLiteConnection( Connection( db ) ) ) {
					conn.Open();
					// Opening the connection creates the .db file, and the schema then gives it
					// the Packages table.
					new SQLiteCommand( File.ReadAllText( Path.Combine( Bin, "packages.sqlite.sql" ) ), conn ).ExecuteNonQuery();
				}
			}
			File.WriteAllLines( Path.Combine( Dir, "connections" ), lines );
		}

		public string Connection( string db ) { return "Data Source=" + Path.Combine( Dir, db + ".db" ) + ";Enlist=False"; }

		public static int FreePort()
		{
			// Port 0 lets the system pick a free port, which is read and released at once.
			var l = new TcpListener( IPAddress.Loopback, 0 );
			l.Start();
			int port = ( (IPEndPoint)l.LocalEndpoint ).Port;
			l.Stop();
			return port;
		}

		/// <summary>
		/// aocday_ID.pkg holding daily.sqlite: the statements, then the package's row in Packages.
		/// </summary>
		public void Package( int id, string statements )
		{
			string src = Path.Combine( Dir, "src" + id );
			Directory.CreateDirectory( src );
			// The Packages row goes after the statements, so applying the package records its id.
			File.WriteAllText( Path.Combine( src, "daily.sqlite" ), statements + "\nINSERT INTO Packages VALUES (" + id + ", 0, 'daily', 'aocday_" + id + ".pkg');\n" );
			// Compressing from inside src stores the entry as the bare name daily.sqlite; return 0
			// only satisfies InDir's Func<T>.
			InDir( src, () => { Zip.Compress( Path.Combine( Packages, "aocday_" + id + ".pkg" ), new[] { "daily.sqlite" } ); return 0; } );
		}

		public static T InDir<T>( string dir, Func<T> f )
		{
			string pwd = Environment.CurrentDirectory;
			Environment.CurrentDirectory = dir;
			// The finally restores the folder even when f throws, as the Assert.Throws cases need.
			try { return f(); }
			finally { Environment.CurrentDirectory = pwd; }
		}

		public Process Start( string exe, string args, string waitFor )
		{
			var info = new ProcessStartInfo( "mono", "\"" + Path.Combine( Bin, exe ) + "\" " + args ) {
				WorkingDirectory = Dir, UseShellExecute = false,
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
			};
			// MONO_IOMAP=all lets Mono match file names without case and accept backslashes.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			Process p = Process.Start( info );
			processes_.Add( p );
			if( waitFor != null ) {
				string line;
				// If the process ends before printing waitFor, ReadLine gives null and the assert
				// fails.
				while( ( line = p.StandardOutput.ReadLine() ) != null && !line.Contains( waitFor ) ) { }
				Assert.NotNull( line );
			}
			return p;
		}

		public void StartServer() { Start( "distcenter.exe", Port + " \"" + Packages + "\"", "serving" ); }

		public int Run( string args, out string output )
		{
			Process p = Start( "aocdaysync.exe", args, null );
			// Standard error is read in the background while standard output is read to the end,
			// so neither pipe fills and blocks the child.
			var err = p.StandardError.ReadToEndAsync();
			output = p.StandardOutput.ReadToEnd() + err.Result;
			Assert.True( p.WaitForExit( 120000 ), "timed out: " + args );
			return p.ExitCode;
		}

		public string Query( string db, string sql )
		{
			using( var conn = new SQLiteConnection( Connection( db ) ) ) {
				conn.Open();
				// Convert.ToString turns DBNull, such as group_concat over no rows, into an empty
				// string.
				return Convert.ToString( new SQLiteCommand( sql, conn ).ExecuteScalar() );
			}
		}

		public void Dispose()
		{
			// Only processes still running are killed, such as servers and proxies never told to
			// quit.
			foreach( Process p in processes_ )
				if( !p.HasExited )
					p.Kill();
		}
	}
}
