// Stand-in for SQL Server Management Objects (SMO): only the members that SqlScriptCommand calls.
// The served SMO packages take Microsoft.Data.SqlClient's SqlConnection, which fails under Mono,
// so this hands the work on to System.Data.SqlClient: one SqlTransaction, one SqlCommand per call.
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.SqlServer.Management.Common
{
	public class ServerConnection
	{
		readonly SqlConnection connection_;
		SqlTransaction transaction_;

		public ServerConnection( SqlConnection connection ) { connection_ = connection; }

		void Connect()
		{
			if( connection_.State != ConnectionState.Open )
				connection_.Open();
		}

		public void BeginTransaction()
		{
			Connect();
			transaction_ = connection_.BeginTransaction();
		}

		public void CommitTransaction()
		{
			transaction_.Commit();
			transaction_ = null;
		}

		public void RollBackTransaction()
		{
			if( transaction_ != null )
				transaction_.Rollback();
			transaction_ = null;
		}

		public void Disconnect() { connection_.Close(); }

		public int ExecuteNonQuery( string sqlCommand )
		{
			if( string.IsNullOrWhiteSpace( sqlCommand ) )
				return 0;
			Connect();
			using( SqlCommand cmd = new SqlCommand( sqlCommand, connection_, transaction_ ) )
				return cmd.ExecuteNonQuery();
		}
	}
}

namespace Microsoft.SqlServer.Management.Smo
{
	using Microsoft.SqlServer.Management.Common;

	public class Server
	{
		public Server( ServerConnection connection ) { ConnectionContext = connection; }

		public ServerConnection ConnectionContext { get; private set; }
	}
}
