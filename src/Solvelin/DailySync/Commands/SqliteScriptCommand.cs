/*
 * Runs a script against SQLite. The text is first split into single statements, which then run one
 * by one on one connection, inside one transaction when Invoker is AdoTransaction. Splitting scans
 * a moving window of the script for a keyword that starts a statement. AddStatement keeps a
 * trigger body together with its CREATE TRIGGER. The osql path is redirected to ADO, and the daily
 * subclass presets file input and a transaction.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Text.RegularExpressions;

using System.Data.SQLite;

using Aoc;

namespace Solvelin.DailySync.Commands
{
	public class SqliteScriptCommand : SqlScriptCommand
	{
		// A CREATE TRIGGER whose body has not reached its END yet.
		static readonly Regex rx_opentrigger = new Regex(@"^CREATE\s+(TEMP\s+|TEMPORARY\s+)?TRIGGER\b(?!.*\bEND\s*;?$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		// The statements of an open trigger's body join it; any other statement stands alone.
		static void AddStatement(List<string> cmds, string statement)
		{
			// Example: once "CREATE TRIGGER t AFTER INSERT ON a BEGIN" is stored, a following
			// "INSERT INTO b VALUES(1);" is appended to it. After the text ends in END or END; the
			// pattern no longer matches, so the next statement starts a new entry.
			if (cmds.Count > 0 && rx_opentrigger.IsMatch(cmds[cmds.Count - 1]))
				cmds[cmds.Count - 1] += "\n" + statement;
			else
				cmds.Add(statement);
		}

		protected override void OsqlExecuteScript()
		{
			Logger.WriteWarning( "sqlite not support osql" );
			AdoExecuteScript();
		}

		protected override void AdoExecuteScript()
		{
			Logger.WriteInfo( "Execute sql script...." );

			string script = Script;
			if( InputKind == SqlInputKind.InputFile )
				script = File.ReadAllText(Script, Encoding.UTF8);

			List<string> cmds = new List<string>();
			string cmd = "";
			string sep = "";

			Stopwatch timer = new Stopwatch();
			timer.Start();

			Regex rx_keyword = new Regex(@"(?:^|(\*/|;)\s*|\r?\n)\s*(INSERT |UPDATE |DELETE |CREATE |ALTER |DROP |PRAGMA |VACUUM )", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			Regex rx_blockc = new Regex(@"^\s*/\*\*\*.*?\*\*\*/\s*$", RegexOptions.Multiline | RegexOptions.Compiled);

			string remain = script;
			int allcount = 0;
			int cur = 0;
			int buflen = 0;

			while (true)
			{
				Match m = rx_keyword.Match(remain);
				if (m != null && m.Success)
				{
					string all = m.Groups[0].Value;
					string terminator = m.Groups[1].Value;
					string action = m.Groups[2].Value;
					// The match consumes the keyword, so the keyword found last is kept in sep and
					// put in front of the text before this match. Example: for "INSERT INTO a
					// VALUES(1);\nINSERT INTO b VALUES(2);", the match at offset 0 yields nothing
					// and sets sep to "INSERT ". The next match yields "INSERT INTO a VALUES(1);",
					// and the tail becomes "INSERT INTO b VALUES(2);".
					cmd = m.Result("$`") + terminator;
					cmd = cmd.Trim();
					int mindex = m.Index;

					if (cmd != "")
					{
						cmd = rx_blockc.Replace(cmd, "").Trim();
						if (cmd != "")
						{
							AddStatement(cmds, sep + cmd);
						}
					}

					allcount++;
					if(allcount % 1000 == 0)
						Console.WriteLine("Parse {0} exper in {1}ms- commands {2}", allcount, timer.ElapsedMilliseconds, cmds.Count);

					sep = action;
					// Moves the window start past the match and resets the window to 10000
					// characters, cut down to what is left of the script.
					cur += mindex + all.Length;
					buflen = 10000;
				}
				else
				{
					// With no match, the window grows by 10000 characters until it reaches the end
					// of the script. Only then is the rest taken as the final statement.
					if (cur + buflen == script.Length)
					{
						if (remain == "")
							break;
						remain = rx_blockc.Replace(remain, "").Trim();
						if (remain == "")
							break;
						AddStatement(cmds, sep + remain.Trim());
						break;
					}
					buflen += 10000;
				}

				if (buflen > script.Length - cur)
					buflen = script.Length - cur;

				remain = script.Substring(cur, buflen);
			}
			
			timer.Stop();

			Logger.WriteInfo("Parse all scripts. expers={0}. commands={1}. in {2}ms", allcount, cmds.Count, timer.ElapsedMilliseconds);

			if (Args.bopt("-debug_parse"))
			{
				string outdir = Args.Opt["-debug_parse"];
				if (!Directory.Exists(outdir))
					throw (E)("No such dir: " + outdir);

				string outfile = Path.Combine(outdir, string.Format("temp_{0:yyyyMMdd_hhmmss}.out", DateTime.Now));
				File.WriteAllLines(outfile, cmds);
				Logger.WriteInfo("Creates {0} with all commands", outfile);
			}

			bool withtransaction = Invoker == SqlInvokeKind.AdoTransaction;

			SQLiteConnection conn = new SQLiteConnection( ConnectionString );

			SQLiteTransaction transaction = null;

			string lastscmd = string.Empty;
			try
			{
				conn.Open();

				if( withtransaction )
					transaction = conn.BeginTransaction();

				SQLiteCommand dcmd = conn.CreateCommand();
				if( withtransaction )
					dcmd.Transaction = transaction;

				Logger.WriteInfo( "[SQL SCRIPT::{0}] run", Script );
				Logger.WriteInfo( "total commands = " + cmds.Count );
				int i = 0;
				for (; i < cmds.Count; i++)
				{
					// Stored so that the failing statement can be logged. One command object is
					// reused, with new text for each statement.
					lastscmd = cmds[i];
					if (i % 100 == 0)
						Logger.WriteInfo("sqlite exec {0}/{1}", i, cmds.Count);
					dcmd.CommandText = cmds[i];
					dcmd.ExecuteNonQuery();					
				}

				if( withtransaction )
					transaction.Commit();
			}
			catch( Exception e )
			{
				Logger.WriteInfo("fail to execute: {0}", lastscmd);
				Logger.WriteError( "executing script failed (reason:{0})", e.Message );

				if( withtransaction && transaction != null )
					transaction.Rollback();

				throw; // original
			}

			finally
			{
				conn.Close();
			}

			Logger.WriteInfo( "Finish - Execute sql script...." );
		}
	}

	public class SqliteDailyScriptCommand : SqliteScriptCommand
	{
		public SqliteDailyScriptCommand( string scriptfile, string connstr, string description = null )
		{
			InputKind = SqlInputKind.InputFile;
			Invoker = SqlInvokeKind.AdoTransaction;
			Script = scriptfile;
			ConnectionString = connstr;
			Description = description;
		}

		public override bool Execute( object context )
		{
			return base.Execute(context);
		}
	}
}
