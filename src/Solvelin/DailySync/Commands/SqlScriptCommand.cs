/*
 * Runs a SQL script, given as inline text or as a file path, against SQL Server, either through
 * the osql tool or through ADO via SMO, optionally inside one transaction. Execute logs any
 * failure and rethrows it. ExecuteScript picks the path from Invoker, and both paths are virtual
 * so that subclasses can replace them. The derived commands only preset the input kind, invoker,
 * script and connection string.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text;
using System.Data.SqlClient;

using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

using Aoc;

namespace Solvelin.DailySync.Commands
{
	public interface ISqlScriptCommand
	{
		SqlInputKind InputKind { get; set; }
		string Script { get; set; }
		SqlInvokeKind Invoker { get; set; }
		bool Execute(object context);
	}

	public enum SqlInputKind
	{
		InlineScript,
		InputFile
	}

	public enum SqlInvokeKind
	{
		Osql,
		Ado,
		AdoTransaction
	}

	public class SqlScriptCommand : DailyCommand, ISqlScriptCommand
	{
		public event SqlInfoMessageEventHandler SqlInfo;

		public SqlInputKind InputKind { get; set; }
		public SqlInvokeKind Invoker { get; set; }
		public string Script { get; set; }
		public string ConnectionString {get; set;}

		public override bool Execute(object context)
		{
			try
			{
				Logger.WriteInfo("[SQL SCRIPT::{0}] run", GetType().Name);
				ExecuteScript();
			}
			catch (Exception ex)
			{
				Aoc.Logger.WriteError("run sql script failed: " + ex.Message);
				Aoc.Logger.WriteError("STACK TRACE: " + ex.StackTrace);
				throw; // original
			}
			return true;
		}

		protected void ExecuteScript()
		{
			Logger.WriteInfo( "Execute sql script...." );

			// Both Ado and AdoTransaction take the ADO path; only Osql reaches osql.
			if( Invoker == SqlInvokeKind.Ado ||
			    Invoker == SqlInvokeKind.AdoTransaction )
				AdoExecuteScript();
			else
				OsqlExecuteScript();

			Logger.WriteInfo( "Finish - Execute sql script...." );
		}

		protected virtual void OsqlExecuteScript()
		{
			Process proc = new Process();
			ProcessStartInfo startInfo = new ProcessStartInfo("osql.exe");
			// The connection details become osql switches. The script is then passed with -Q as
			// query text or with -i as an input file path.
			startInfo.Arguments = ConvertSqlConnectionToOsqlArg( ConnectionString );
			if( InputKind == SqlInputKind.InlineScript )
				startInfo.Arguments += String.Format( " -Q {0}", QuoteArg( Script ) );
			else
				startInfo.Arguments += String.Format( " -i {0}", QuoteArg( Script ) );


			proc.StartInfo = startInfo;

			if( !proc.Start() )
				throw new Exception( "fail to run osql" );

			// Blocks until osql ends. A non-zero exit code becomes an exception, so Execute logs
			// it and rethrows.
			proc.WaitForExit();

			if( proc.ExitCode != 0 )
				throw new Exception( "osql exit with bad code : " + proc.ExitCode );
		}

		protected virtual void AdoExecuteScript()
		{
			string script = Script;
			if( InputKind == SqlInputKind.InputFile )
				script = File.ReadAllText(Script, Encoding.UTF8);

			bool withtransaction = Invoker == SqlInvokeKind.AdoTransaction;

			SqlConnection conn = new SqlConnection( ConnectionString );
			conn.InfoMessage += new SqlInfoMessageEventHandler(connection_InfoMessage);

			ServerConnection svrconn = new ServerConnection(conn); // do not close

			if( withtransaction )
				svrconn.BeginTransaction();

			Server svr = new Server(svrconn);

			try {
				Logger.WriteInfo( "[SQL SCRIPT::{0}] run", Script );
				StringReader sr = new StringReader( script );
				StringBuilder sbld = new StringBuilder();
				string ln;
				int pc = 0;
				// Lines are buffered. Each line that passes the empty-line test sends the buffered
				// text as one batch and clears the buffer.
				while( ( ln = sr.ReadLine() ) != null ) {
					pc++;
					// empty line
					if( ln == (rx)(rx_i)"^\\s*$" ) {
						if( pc == 100 ) {
							pc = 0;
							Logger.WriteInfo( "execute daily script block" );
						}
						svr.ConnectionContext.ExecuteNonQuery( sbld.ToString() );
						sbld.Clear();
					}
					else
						sbld.AppendLine( ln );
				}

				// Text after the last empty line is sent here, so a script with no empty lines
				// runs as a single batch.
				if( sbld.Length > 0 )
					svr.ConnectionContext.ExecuteNonQuery( sbld.ToString() );

				if( withtransaction )
					svrconn.CommitTransaction();

			}
			catch( Exception ex ) {
				// If a transaction was opened, it is rolled back before the error is logged and
				// rethrown. The finally block disconnects in every case.
				if( withtransaction )
					svrconn.RollBackTransaction();

				Logger.WriteError( "executing script failed (reason:{0})", ex.Message );
				if( ex.InnerException != null )
					Logger.WriteError( "inner: {0}", ex.InnerException.Message );

				throw; // original
			}
			finally {
				svrconn.Disconnect();
			}

		}

		void connection_InfoMessage(object sender, SqlInfoMessageEventArgs e)
		{
			if( SqlInfo != null )
				SqlInfo( sender, e );
		}

		static string ConvertSqlConnectionToOsqlArg( string connection )
		{
			string server, catalog, username, password;
			bool ts;

			ParseSqlConnection( connection,
				out server,
				out catalog,
				out ts,
				out username,
				out password );


			if( !ts )
				return String.Format( "-S {0} -d {1} -U {2} -P {3} ", QuoteArg( server ), QuoteArg( catalog ), QuoteArg( username ), QuoteArg( password ) );

			return String.Format( "-S {0} -d {1} -E ", QuoteArg( server ), QuoteArg( catalog ) );

		}

		/// <summary>
		/// Wraps a value in double quotes for the command line. Inner quotes get a backslash, and a
		/// trailing backslash is doubled so that it cannot escape the closing quote. Null becomes
		/// an empty quoted string. Example: C:\dir\ becomes "C:\dir\\".
		/// </summary>
		static string QuoteArg( string value )
		{
			string s = ( value ?? "" ).Replace( "\"", "\\\"" );
			if( s.EndsWith( "\\" ) )
				s += "\\";
			return "\"" + s + "\"";
		}

		/// <summary>
		/// Splits on ';' and then on '=', keeping only pieces with exactly one '='. A value that
		/// itself contains '=' therefore loses its key. Keys match without regard to case, and a
		/// missing key yields null.
		/// </summary>
		static void ParseSqlConnection( string connection, out string server, out string catalog, out bool trustedConnection, out string username, out string password )
		{
			username = password = null;

			NameValueCollection nv;
			nv = new NameValueCollection( StringComparer.InvariantCultureIgnoreCase );
			foreach( var kvp in connection.Split( ';' ) ) {
				string[] tv = kvp.Split( '=' );
				if( tv.Length == 2 )
					nv.Add( tv[0].Trim(), tv[1].Trim() );
			}

			server = nv["Data Source"];
			catalog = nv["Initial Catalog"];

			try { username = nv["User ID"]; }
			catch { }

			try { password = nv["Password"]; }
			catch { }

			// With no user name the connection counts as trusted, so osql gets -E instead of -U
			// and -P.
			trustedConnection = String.IsNullOrEmpty( username );

		}
	}

	public class SqlDailyScriptCommand : SqlScriptCommand
	{
		/// <summary>
		/// Reads the script from the given file and runs it through ADO without a transaction.
		/// </summary>
		public SqlDailyScriptCommand( string scriptfile, string connstr, string description = null )
		{
			InputKind = SqlInputKind.InputFile;
			Invoker = SqlInvokeKind.Ado;
			Script = scriptfile;
			ConnectionString = connstr;
			Description = description;
		}

		public override bool Execute( object context )
		{
			return base.Execute(context);
		}
	}

	public class SqlDailyInlineCommand : SqlScriptCommand
	{
		/// <summary>
		/// Despite the parameter name, the text is run as the script itself, through ADO without a
		/// transaction.
		/// </summary>
		public SqlDailyInlineCommand( string scriptfile, string connstr, string description = null )
		{
			InputKind = SqlInputKind.InlineScript;
			Invoker = SqlInvokeKind.Ado;
			Script = scriptfile;
			ConnectionString = connstr;
			Description = description;
		}
	}
}
