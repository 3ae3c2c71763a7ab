using System;
using System.Diagnostics;
using Aoc;
using System.ServiceModel;

namespace AocDaySync
{
	/// <summary>
	/// Relay that forwards each request to the upstream service chosen by the context; one
	/// process-wide instance, created only through Init.
	/// </summary>
	public class ProxyServer : IAocDaySyncService
	{
		private static ProxyServer instance_;
		private static object syncobj_ = new object();
		private IAocDaySyncService service_;
		private DbSyncContext context_;

		private ProxyServer()
		{}

		/// <summary>
		/// Call once at startup; a second call fails the assertion. Builds the upstream service
		/// from the same context as direct mode.
		/// </summary>
		public static ProxyServer Init( DbSyncContext context )
		{
			Trace.Assert( instance_ == null, "internal error - server already initialized" );

			instance_ = new ProxyServer();
			instance_.context_ = context;
			instance_.service_ = DBSync.FactorySyncService( context );

			return instance_;
		}

		public static ProxyServer Instance
		{
			get {
				Trace.Assert( instance_ != null, "server not initialized" );
				lock( syncobj_ )
					return instance_;
			}
		}

		public DbSyncContext Context { get { return instance_.context_; } }

		/// <summary>
		/// On failure the error is logged and reaches the caller as a FaultException.
		/// </summary>
		public Package GetLastPackage()
		{
			Package p = null;
			try {
				p = instance_.service_.GetLastPackage();
				Logger.WriteInfo( "Request: GetLastPackage (result = {0})", p.UpdateId );
			}
			catch (Exception ex) {
				HandleError(ex);
			}

			return p;
		}

		/// <summary>
		/// Any upstream error reaches the caller as a FaultException; the log line also throws when
		/// the upstream returns null, which lands in the same handler.
		/// </summary>
		public Package[] GetPackagesForUpdate( int lastId, int max )
		{
			Package[] ps = null;

			try {
				ps = instance_.service_.GetPackagesForUpdate( lastId, max );
				Logger.WriteInfo( "Request: GetPackagesForUpdate ({0}, {1}) = {2})", lastId, max, ps.Length );
			}
			catch( Exception ex ) {
				HandleError( ex );
			}

			return ps;
		}

		public byte[] GetFile( int id )
		{
			byte[] ret = null;
			
			try {
				ret = instance_.service_.GetFile( id );
				Logger.WriteInfo( "Request: GetFile ({0}) = total bytes {1}", id, ret.Length );
			}
			catch( Exception ex ) {
				HandleError( ex );
			}

			return ret;
		}

		/// <summary>
		/// A faulted WCF channel can't be reused, so it is aborted and replaced with a new client for
		/// the context URI before the next request.
		/// </summary>
		private void HandleError( Exception e )
		{
			lock( instance_.service_ ) {
				// reset faulted channel
				if( instance_.service_ is AocDayWcfClient && 
					( (AocDayWcfClient)instance_.service_).State == CommunicationState.Faulted ) {

					( (AocDayWcfClient)instance_.service_).Abort();
					instance_.service_ = AocDayWcfClient.Create( Context.Uri.ToString() );
				}
			}

			if( e is FaultException ) {
				FaultException fe = (FaultException)e;
				string msg = "Error encountered at proxy: " + fe.Code.Name;
				AocDaySyncApp.LogError( e, msg );
				throw e;
			}

			AocDaySyncApp.LogError( e, e.Message );
			throw new FaultException( e.Message, new FaultCode("A") );
		}
	}
}
