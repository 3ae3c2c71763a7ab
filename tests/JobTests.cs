/*
 * Runs the built aocdaysync.exe as a separate process in a fresh Site for each job: help, a
 * missing URL, -last, a direct sync, a sync through the proxy, and -debug_parse. Each test writes
 * its packages, starts the package server when the job needs one, runs the job, and checks the
 * exit code and output. It then reads the SQLite databases back with Site.Query, where
 * group_concat(UpdId) over Packages lists the ids applied, such as "1,2".
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each job of the program, run as a process against the distribution-center stand-in.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// Package 1 in several tests creates Items with row 1; a package 2 that adds row 2 brings
		/// Items to "one,two".
		/// </summary>
		const string Items = "CREATE TABLE Items (Id INTEGER PRIMARY KEY, Name TEXT);\nINSERT INTO Items VALUES (1, 'one');";

		[Fact]
		public void HelpPrintsUsage()
		{
			using( var site = new Site() ) {
				string output;
				// Site() writes a connections file holding only a comment, so help is printed
				// without any database; the exit code is not checked.
				site.Run( "-h", out output );
				Assert.Contains( "USAGE: aocdaysync [options]", output );
			}
		}

		[Fact]
		public void MissingUrlExitsOne()
		{
			using( var site = new Site( "a" ) ) {
				string output;
				Assert.Equal( 1, site.Run( "", out output ) );
				Assert.Contains( "ERROR: missing/bad '-url' arg", output );
			}
		}

		[Fact]
		public void LastWritesTheIdAndExitsWithIt_AndFailsWithMinusOne()
		{
			using( var site = new Site( "a" ) ) {
				site.Package( 1, Items );
				// Package 2 has no statements of its own, only the Packages row that Site.Package
				// appends, so it still counts as the last package.
				site.Package( 2, "" );
				site.StartServer();
				string output, last = Path.Combine( site.Dir, "aocday.pkg" );
				// -last exits with the server's last package id, here 2, and writes it to
				// aocday.pkg in the working folder.
				Assert.Equal( 2, site.Run( "-last -url solvelin://127.0.0.1:" + site.Port, out output ) );
				Assert.Equal( "2", File.ReadAllText( last ) );

				// Nothing listens on a FreePort port, so the query fails; exit code -1 reads as
				// 255 because Unix keeps only the low 8 bits. After this run the aocday.pkg from
				// the first run is gone.
				Assert.Equal( 255, site.Run( "-last -url solvelin://127.0.0.1:" + Site.FreePort(), out output ) );
				Assert.False( File.Exists( last ) );
			}
		}

		[Fact]
		public void DirectSyncBringsEachDatabaseToTheLastPackage()
		{
			using( var site = new Site( "a", "b" ) ) {
				site.Package( 1, Items );
				site.Package( 2, "INSERT INTO Items VALUES (2, 'two');" );
				site.StartServer();
				string output;
				Assert.Equal( 0, site.Run( "-url solvelin://127.0.0.1:" + site.Port, out output ) );
				foreach( string db in new[] { "a", "b" } ) {
					Assert.Equal( "1,2", site.Query( db, "SELECT group_concat(UpdId) FROM Packages" ) );
					Assert.Equal( "one,two", site.Query( db, "SELECT group_concat(Name) FROM Items" ) );
				}
			}
		}

		[Fact]
		public void SyncThroughTheProxyBringsTheDatabaseToTheLastPackage()
		{
			using( var site = new Site( "a" ) ) {
				site.Package( 1, Items );
				site.Package( 2, "INSERT INTO Items VALUES (2, 'two');" );
				site.StartServer();
				int listen = Site.FreePort();
				// Start returns only once the proxy prints its prompt, so it is listening before
				// the client runs.
				Process proxy = site.Start( "aocdaysync.exe", "-proxy -url solvelin://127.0.0.1:" + site.Port + " -listen 127.0.0.1:" + listen, "enter 'quit' to exit" );
				string output;
				Assert.Equal( 0, site.Run( "-url proxy://127.0.0.1:" + listen, out output ) );
				Assert.Equal( "1,2", site.Query( "a", "SELECT group_concat(UpdId) FROM Packages" ) );
				Assert.Equal( "one,two", site.Query( "a", "SELECT group_concat(Name) FROM Items" ) );

				proxy.StandardInput.WriteLine( "quit" );
				// Sending quit ends the proxy, which frees the listen port for the second proxy
				// below.
				Assert.True( proxy.WaitForExit( 30000 ) );

				// with its input closed, as when started in the background, the proxy goes on serving
				proxy = site.Start( "aocdaysync.exe", "-proxy -url solvelin://127.0.0.1:" + site.Port + " -listen 127.0.0.1:" + listen, "enter 'quit' to exit" );
				proxy.StandardInput.Close();
				Assert.Equal( 0, site.Run( "-url proxy://127.0.0.1:" + listen, out output ) );
				// Database a already holds package 2 from the first run, so both sides report 2.
				Assert.Contains( "server = 2, local = 2", output );
			}
		}

		[Fact]
		public void DebugParseWritesTheStatements_AndAMissingDirStops()
		{
			using( var site = new Site( "a" ) ) {
				site.Package( 1, Items );
				site.StartServer();
				string output, dir = Path.Combine( site.Dir, "parsed" );
				// The -debug_parse folder does not exist yet, so the job fails and applies
				// nothing; Packages stays empty.
				Assert.NotEqual( 0, site.Run( "-url solvelin://127.0.0.1:" + site.Port + " -debug_parse " + dir, out output ) );
				Assert.Contains( "No such dir: " + dir, output );
				Assert.Equal( "", site.Query( "a", "SELECT group_concat(UpdId) FROM Packages" ) );

				Directory.CreateDirectory( dir );
				Assert.Equal( 0, site.Run( "-url solvelin://127.0.0.1:" + site.Port + " -debug_parse " + dir, out output ) );
				// The parsed statements go one per line to a temp_*.out file, ending with the
				// Packages row that Site.Package appended.
				string[] lines = File.ReadAllLines( Directory.GetFiles( dir, "temp_*.out" )[0] );
				Assert.Equal( new[] { "CREATE TABLE Items (Id INTEGER PRIMARY KEY, Name TEXT);", "INSERT INTO Items VALUES (1, 'one');",
					"INSERT INTO Packages VALUES (1, 0, 'daily', 'aocday_1.pkg');" }, lines );
			}
		}
	}
}
