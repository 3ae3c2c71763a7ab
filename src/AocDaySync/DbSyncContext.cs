/*
 * Holds the run settings taken from the command-line URL and, in master mode, the named database
 * connections read from the connections file. Each connection name maps to its connection string
 * and to a factory that builds the SQL script command that applies a package to that database;
 * DBSync looks both up by name. In proxy mode the connection maps are never filled, so only
 * master-mode code may use the connection members.
 */
using System;
using Aoc.Collections;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Aoc;
using Solvelin.DailySync.Commands;

namespace AocDaySync {
	public class DbSyncContext {
		public readonly Uri Uri;
		public readonly string ProxyUrl;
		public readonly double CycleDuration = 30;

		DSi<string> connections_;
		DSi<CommandFactory> connectionsSqlCommands_;
		public DbSyncContext(string uri, string listen = "localhost:7777") {
			ProxyUrl = listen;
			if (uri == null || uri != (rx)(rx_i)@"^(proxy|solvelin)://(.+)$") {
				Logger.WriteError("ERROR: missing/bad '-url' arg");
				Environment.Exit(1);
			}
			Uri = (rx.D1.ToLower() == "solvelin") ? new Uri("http://" + rx.D2 + "/AocdayWebService.asmx") : new Uri("net.tcp://" + rx.D2 + "/AocDayProxyService.svc");
			if (IsProxy)
			{
				if (string.IsNullOrEmpty( ProxyUrl )) {
					ProxyUrl = "localhost:7777";
				}
			} else { LoadConnections(); }  
		}
		public bool IsProxy { get { return Args.bopt("-proxy"); } }
		public string ConnectedTo {
			get {
				if (Uri.ToString().StartsWith("net.tcp")) return "Proxy";
				else return "A-online";
			}
		}
 
		public string[] Connections { get { return connections_.Keys.ToArray(); } }
		public SqlProvider GetProvider( string name) {
			if (connections_[name] == (rx)(rx_i)@"initial\s+catalog" ) return SqlProvider.MSSql;
			return SqlProvider.Sqlite;
		}
		public AocSyncSql GetSyncQ(string name)  { return new AocSyncSql( connections_[name]);  }
		public SqlScriptCommand GetSqlScriptCommand(string connectionName) {
			if (! connectionsSqlCommands_.ContainsKey(connectionName) )
				throw new Exception("unkown connection name: " + connectionName);
			Trace.Assert(connections_.ContainsKey(connectionName), "internal error - not in connection " + connectionName);
			return connectionsSqlCommands_[connectionName](connectionName);
		}
		public string GetConnectionString(string name) {
			return connections_[name];
		}
		public override string ToString() {
			var s = string.Format("AocDaySync connect to {0} at {1}:{2}", ConnectedTo, Uri.Host,Uri.Port);
			if (IsProxy) { s += " listen on " + ProxyUrl; }
			return s;
		}
		void LoadConnections() {
			connections_ = new DSi<string>();
			connectionsSqlCommands_ = new DSi<CommandFactory>();
			string[] lines = File.ReadAllLines("connections");
			foreach (var l in lines) {
				// Lines fitting the comment pattern are skipped, lines fitting the name = value
				// pattern are registered under that name, and other lines are ignored; a file with
				// no entries makes the constructor throw.
				if (l == (rx)@"^\s*\#.*$") continue;
				if (l == (rx)@"^\s*(\w+)\s*=\s*(.+)$") {
					string name = rx.D1;
					string connstr = rx.D2;
					connections_.Add(name, connstr);
					connectionsSqlCommands_.Add(name, SqlScriptCommandFactory);
				}
			}
			if (connectionsSqlCommands_.Count == 0)
				throw new Exception("no connections declared. secc 'connections'");
		}
 
		public SqlScriptCommand SqlScriptCommandFactory(string name) {
			SqlScriptCommand res=null ;
			if (GetProvider(name) == SqlProvider.MSSql) {
				res = new SqlScriptCommand() { Script = "daily.sql" };
			} else {
				// Both providers end up with AdoTransaction and InputFile settings; SQL Server
				// runs the daily.sql script and SQLite runs daily.sqlite.
				res = new SqliteScriptCommand() { Script = "daily.sqlite", Invoker = SqlInvokeKind.AdoTransaction };
			}
			res.ConnectionString = connections_[name];
			res.InputKind = SqlInputKind.InputFile;
			res.Invoker = SqlInvokeKind.AdoTransaction;
			return res;
		}

	}
}
