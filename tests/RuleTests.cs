/*
 * Checks the rules the jobs rest on, mostly in-process: option parsing, rx matching, DbSyncContext
 * built from a connections file and a URL, the SQL splitter run through SqliteScriptCommand, Zip,
 * and AocSyncSql. Rollback, package sequence and proxy faults are checked through aocdaysync.exe.
 * Args.Opt is static, so tests that build a DbSyncContext reset it first with an empty argument
 * list, and reset it again after setting -proxy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Text;
using Aoc;
using AocDaySync;
using Solvelin.DailySync.Commands;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The rules that the jobs rest on.
	/// </summary>
	public class RuleTests
	{
		const string Spec = "-h :b; -proxy :b; -url :s; -listen :s; -last :b; -debug_parse :s; ";

		/// <summary>
		/// SourceLevels.Warning has the bits 1, 2 and 4, and TraceEventType.Information is 8, so 7
		/// &amp; 8 = 0. Logger therefore prints no information lines to the test output, while
		/// warnings and errors still show.
		/// </summary>
		static RuleTests() { Logger.ScreenVerbosity = SourceLevels.Warning; }

		[Fact]
		public void ArgsReadsFlagsAndValues_AndRefusesAnUnknownOption()
		{
			Args.ProcessOptions( new[] { "-proxy", "-url", "solvelin://h" }, Spec );
			Assert.True( Args.bopt( "-proxy" ) );
			Assert.False( Args.bopt( "-last" ) );
			Assert.Equal( "solvelin://h", Args.Opt["-url"] );
			Assert.Null( Args.Opt["-listen"] );

			// An option not in the spec throws E naming it; Opt was already emptied before the
			// loop, and the next call leaves it empty for other tests.
			E e = Assert.Throws<E>( () => Args.ProcessOptions( new[] { "-interval", "5" }, Spec ) );
			Assert.Contains( "-interval", e.Message );
			Args.ProcessOptions( new string[0], Spec );
		}

		[Fact]
		public void RxMatchesWithOrWithoutCase_AndKeepsTheGroups()
		{
			// The rx_i conversion builds a case-ignoring pattern, and the cast to rx makes the rx
			// == operator run on it; the groups keep the text's own case.
			Assert.True( "PROXY://h:1" == (rx)(rx_i)@"^(proxy|solvelin)://(.+)$" );
			Assert.Equal( "PROXY", rx.D1 );
			Assert.Equal( "h:1", rx.D2 );
			// Without rx_i the lowercase pattern does not match; D1 and D2 are set only on a
			// match, so they still hold PROXY and h:1.
			Assert.True( "PROXY://h:1" != (rx)@"^(proxy|solvelin)://(.+)$" );
		}

		[Fact]
		public void ConnectionsSkipCommentsAndChooseTheProvider_AndNoneIsRefused()
		{
			Args.ProcessOptions( new string[0], Spec );
			using( var site = new Site() ) {
				string file = Path.Combine( site.Dir, "connections" );
				// The # line is skipped, and the line with two spaces inside Initial  Catalog is
				// still read as SQL Server.
				File.WriteAllLines( file, new[] { "# old = Data Source=old.db", "lite = Data Source=x.db", "big = Data Source=srv;Initial  Catalog=aoc" } );
				// InDir makes site.Dir the current folder while the context is built, so it reads
				// this connections file.
				var context = Site.InDir( site.Dir, () => new DbSyncContext( "solvelin://h:1", null ) );
				Assert.Equal( new[] { "lite", "big" }, context.Connections );
				Assert.Equal( SqlProvider.Sqlite, context.GetProvider( "lite" ) );
				Assert.Equal( SqlProvider.MSSql, context.GetProvider( "big" ) );
				Assert.Equal( "daily.sqlite", Assert.IsType<SqliteScriptCommand>( context.GetSqlScriptCommand( "lite" ) ).Script );
				Assert.Equal( "daily.sql", Assert.IsType<SqlScriptCommand>( context.GetSqlScriptCommand( "big" ) ).Script );

				File.WriteAllLines( file, new[] { "# nothing" } );
				// Assert.Throws accepts only exactly System.Exception, so a file with no
				// connection must throw that type, not a subclass such as E.
				Assert.Throws<Exception>( () => Site.InDir( site.Dir, () => new DbSyncContext( "solvelin://h:1", null ) ) );
			}
		}

		[Fact]
		public void UrlChoosesTheService_AndTheProxyListensOnTheDefault()
		{
			Args.ProcessOptions( new string[0], Spec );
			using( var site = new Site( "a" ) ) {
				var direct = Site.InDir( site.Dir, () => new DbSyncContext( "solvelin://h:1", null ) );
				Assert.Equal( "http://h:1/AocdayWebService.asmx", direct.Uri.ToString() );
				Assert.Equal( "A-online", direct.ConnectedTo );
				var relayed = Site.InDir( site.Dir, () => new DbSyncContext( "proxy://h:2", null ) );
				Assert.Equal( "net.tcp://h:2/AocDayProxyService.svc", relayed.Uri.ToString() );
				Assert.Equal( "Proxy", relayed.ConnectedTo );
			}
			Args.ProcessOptions( new[] { "-proxy" }, Spec );
			// With -proxy and no -listen, the proxy address falls back to localhost:7777; the
			// reset after it keeps -proxy out of later tests.
			Assert.Equal( "localhost:7777", new DbSyncContext( "solvelin://h:1", null ).ProxyUrl );
			Args.ProcessOptions( new string[0], Spec );
		}

		static void RunScript( string connection, string script )
		{
			// Runs the given text itself as the script, in one ADO transaction on a SQLite
			// connection.
			new SqliteScriptCommand { ConnectionString = connection, Script = script, InputKind = SqlInputKind.InlineScript, Invoker = SqlInvokeKind.AdoTransaction }.Execute( null );
		}

		[Fact]
		public void SplitterKeepsSemicolonsInStrings_AndDropsBlockComments_AndKeepsATriggerWhole()
		{
			using( var site = new Site( "a" ) ) {
				RunScript( site.Connection( "a" ), "CREATE TABLE T (V TEXT);\n/*** header ***/\nINSERT INTO T VALUES ('x; y');insert into T VALUES ('z')\n/*** trailer ***/\n" );
				Assert.Equal( "x; y|z", site.Query( "a", "SELECT group_concat(V, '|') FROM T" ) );

				// The trigger body holds two semicolons, so the trigger is created whole only if
				// BEGIN..END stays together. Inserting 'w' then logs w and appends '!'.
				RunScript( site.Connection( "a" ), "CREATE TABLE L (V TEXT);\nCREATE TRIGGER TL AFTER INSERT ON T\nBEGIN\n  INSERT INTO L VALUES (new.V);\n  UPDATE L SET V = V || '!';\nEND;\n" );
				RunScript( site.Connection( "a" ), "INSERT INTO T VALUES ('w');" );
				Assert.Equal( "w!", site.Query( "a", "SELECT group_concat(V, '|') FROM L" ) );
			}
		}

		[Fact]
		public void ZipUnpacksBesideTheArchive()
		{
			using( var site = new Site() ) {
				site.Package( 1, "" );
				// With null as the second argument, daily.sqlite is unpacked into the archive's
				// own folder.
				Zip.Decompress( Path.Combine( site.Packages, "aocday_1.pkg" ), null );
				Assert.True( File.Exists( Path.Combine( site.Packages, "daily.sqlite" ) ) );
			}
		}

		[Fact]
		public void SplitterRunsAScriptLongerThanItsWindow()
		{
			using( var site = new Site( "a" ) ) {
				var script = new StringBuilder( "CREATE TABLE T (V TEXT);\n" );
				// One 25000-character value plus 400 of 40 characters gives 401 rows and 25000 +
				// 400 × 40 = 41000 characters, so a lost or shortened statement changes a count.
				script.AppendLine( "INSERT INTO T VALUES ('" + new string( 'w', 25000 ) + "');" );
				for( int i = 0; i < 400; i++ )
					script.AppendLine( "INSERT INTO T VALUES ('" + new string( 'v', 40 ) + "');" );
				RunScript( site.Connection( "a" ), script.ToString() );
				Assert.Equal( "401", site.Query( "a", "SELECT count(*) FROM T" ) );
				Assert.Equal( "41000", site.Query( "a", "SELECT sum(length(V)) FROM T" ) );
			}
		}

		[Fact]
		public void AFailingStatementRollsThePackageBack_AndStopsTheSync()
		{
			using( var site = new Site( "a" ) ) {
				// The CREATE succeeds and the INSERT fails; the checks show the CREATE undone,
				// nothing registered, and package 2 never applied.
				site.Package( 1, "CREATE TABLE Items (Id INTEGER);\nINSERT INTO Missing VALUES (1);" );
				site.Package( 2, "" );
				site.StartServer();
				string output;
				Assert.NotEqual( 0, site.Run( "-url solvelin://127.0.0.1:" + site.Port, out output ) );
				Assert.Contains( "no such table: Missing", output );
				Assert.Equal( "0", site.Query( "a", "SELECT count(*) FROM sqlite_master WHERE name = 'Items'" ) );
				Assert.Equal( "", site.Query( "a", "SELECT group_concat(UpdId) FROM Packages" ) );
			}
		}

		[Fact]
		public void APackageOutOfSequenceStopsTheSync()
		{
			using( var site = new Site( "a" ) ) {
				site.Package( 1, "" );
				// Package 2 is missing, so the sync stops after 1 and reports the local and remote
				// ids 1/3.
				site.Package( 3, "" );
				site.StartServer();
				string output;
				site.Run( "-url solvelin://127.0.0.1:" + site.Port, out output );
				Assert.Contains( "internal error - problem with local/remote packages 1/3", output );
				Assert.Equal( "1", site.Query( "a", "SELECT group_concat(UpdId) FROM Packages" ) );
			}
		}

		[Fact]
		public void RegisterCommandRaisesTheLastPackageId()
		{
			using( var site = new Site( "a" ) ) {
				var sql = new AocSyncSql( site.Connection( "a" ) );
				Assert.Equal( 0, sql.GetLastPackageId() );
				// Dt is stored as 10, the days from 1970-01-01 to 1970-01-11; GetLastPackageId
				// reads 0 on an empty table and 7 afterwards.
				sql.RegisterCommand( 7, new DateTime( 1970, 1, 11 ), "daily", "aocday_7.pkg" );
				Assert.Equal( 7, sql.GetLastPackageId() );
				Assert.Equal( "10|daily|aocday_7.pkg", site.Query( "a", "SELECT Dt || '|' || Command || '|' || Description FROM Packages" ) );
			}
		}

		[Fact]
		public void AnUpstreamErrorReachesTheProxyClientAsAFault()
		{
			Args.ProcessOptions( new string[0], Spec );
			using( var site = new Site( "a" ) ) {
				int listen = Site.FreePort();
				// no stand-in is started: the upstream is down
				site.Start( "aocdaysync.exe", "-proxy -url solvelin://127.0.0.1:" + site.Port + " -listen 127.0.0.1:" + listen, "enter 'quit' to exit" );
				var context = Site.InDir( site.Dir, () => new DbSyncContext( "proxy://127.0.0.1:" + listen, null ) );
				// Nothing listens on site.Port, so the proxy's upstream call fails and the net.tcp
				// client gets a FaultException carrying the socket error; Dispose kills the proxy,
				// which was never quit.
				var fault = Assert.ThrowsAny<FaultException>( () => DBSync.FactorySyncService( context ).GetLastPackage() );
				Assert.Contains( "Connection refused", fault.Message );
			}
		}
	}
}
