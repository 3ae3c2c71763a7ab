/*
 * Declares the service contract shared by the SOAP and WCF clients and the proxy host, plus the
 * script-command factory delegate and the provider enum.
 */
using System.ServiceModel;

using Solvelin.DailySync.Commands;

namespace AocDaySync
{
	public delegate SqlScriptCommand CommandFactory( string conn );

	public enum SqlProvider
	{
		MSSql = 0,
		Sqlite
	}

  [ServiceContract]
  public interface IAocDaySyncService
  {
    [OperationContract]
    Package GetLastPackage();

    [OperationContract]
    Package[] GetPackagesForUpdate( int lastId, int max );

    [OperationContract]
    byte[] GetFile(int id);
  }
}
