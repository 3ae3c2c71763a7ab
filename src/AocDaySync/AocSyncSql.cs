/*
 * Reads from and appends to the Packages table over one database connection, which is SQL Server
 * or SQLite depending on the connection string. The constructor builds the connection once, and
 * both methods share it. Each method opens the connection only if it is closed, and closes it
 * again only in that case, so a caller that opened it first keeps it open. Errors are logged and
 * then rethrown after the finally block.
 */
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;
using Solvelin.DailySync.Commands;
using Aoc;


namespace AocDaySync {
	public class AocSyncSql {
		DbConnection connection_; 
		public AocSyncSql(string connstr ) {
			connection_ = GetConnection(connstr);
		}
		public int GetLastPackageId()
		{
			System.Exception exp = null;
			System.Data.ConnectionState state = connection_.State;
			try {
				if (state != System.Data.ConnectionState.Open) { connection_.Open(); }
				string cmdText = "SELECT Max(updId) FROM Packages";
				System.Data.Common.DbCommand cmdObj = connection_.CreateCommand();
				cmdObj.CommandText = cmdText;
				object result = cmdObj.ExecuteScalar();
				// An empty Packages table makes Max return DBNull, which is reported as 0, so the
				// first package DBSync.SyncDb expects is id 1.
				if (result is System.DBNull ) { return 0; } 
				return System.Convert.ToInt32(result);
			} catch (System.Exception exc) {
				Aoc.Logger.WriteError("fail requsting last package from " + connection_.ConnectionString);
				exp = exc;
			} finally {
				if (state != System.Data.ConnectionState.Open) { connection_.Close(); }
			}
			if (exp != null) { throw exp; }
			return -1;
		}
		public void RegisterCommand(int id, System.DateTime dt, string command, string description) {
			System.Exception exp = null;
			// SQL Server gets a quoted yyyyMMdd literal. SQLite gets the number of whole days
			// since 1970-01-01 instead, e.g. 1970-01-11 becomes 10.
			string dtstr = "'"+dt.ToString("yyyyMMdd")+"'";
			if (connection_ is SQLiteConnection) {
				dtstr = (dt - new System.DateTime(1970,1,1)).Days.ToString(); 
			}
			string query = string.Format(
				@"INSERT INTO Packages ( UpdId ,Dt , Command ,Description)
VALUES  ({0}, {1}, @command, @description)", id, dtstr);
			System.Data.ConnectionState state = connection_.State;
			try {
				if (state != System.Data.ConnectionState.Open) { connection_.Open(); }
				System.Data.Common.DbCommand cmdObj = connection_.CreateCommand();
				cmdObj.CommandText = query;
				DbParameter commandParam = cmdObj.CreateParameter();
				commandParam.ParameterName = "@command";
				commandParam.Value = command ?? string.Empty;
				cmdObj.Parameters.Add(commandParam);
				DbParameter descriptionParam = cmdObj.CreateParameter();
				descriptionParam.ParameterName = "@description";
				descriptionParam.Value = description ?? string.Empty;
				cmdObj.Parameters.Add(descriptionParam);
				cmdObj.ExecuteNonQuery();
				return;
			} catch (System.Exception exc) {
				Aoc.Logger.WriteError("fail requsting last package from " + connection_.ConnectionString);
				exp = exc;
			} finally {
				if (state != System.Data.ConnectionState.Open) { connection_.Close(); }
			}
			if (exp != null) { throw exp; }
		}
		public string ConnectionString { get { return connection_.ConnectionString; } } 
		public static DbConnection GetConnection(string connstr) {
			// When the comparison against the rx(rx_i) pattern for initial catalog holds, a
			// SqlConnection is returned; any other string gets a SQLiteConnection.
			if (connstr == (rx)(rx_i)@"initial\s+catalog")
				return new SqlConnection(connstr);
			else 
				return new SQLiteConnection(connstr);
		}
	}

}
