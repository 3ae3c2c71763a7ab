/*
 * Runs the program in proxy or master mode, as the context says. A proxy hosts the sync service
 * over net.tcp until quit is typed. A master pulls missing packages from the server and applies
 * them to each configured database, one package at a time. Each package is downloaded into pkg,
 * unzipped there and run as a script command, with the working directory switched to pkg
 * meanwhile. MasterMain sets the service client that SyncAll and the helpers use.
 */
using System;
using System.Net;
using System.Web.Services.Protocols;
using System.Data.Common;

using Solvelin.DailySync.Commands;

using Aoc;
using Aoc.Utils;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Core;
 

namespace AocDaySync
{
	public class DBSync {
		private DbSyncContext context_;
		private IAocDaySyncService serviceClient_;

		public DBSync( DbSyncContext context ) { context_ = context; }
		public DbSyncContext Context { get { return context_; } }
		public void Run()  	{
			if (Context.IsProxy) ProxyMain();
			else MasterMain();
		}

		#region proxy 
		public void ProxyMain()
		{
			Logger.WriteInfo("run PRoxyMain");
			Uri proxyUri = new Uri( "net.tcp://" + Context.ProxyUrl + "/AocDayProxyService.svc");
			ProxyServer.Init(context_);
			using (ServiceHost host = new ServiceHost(typeof(ProxyServer), proxyUri)) {
				XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas();
				quotas.MaxArrayLength = int.MaxValue;
				NetTcpBinding tcpBinding = new NetTcpBinding();
				tcpBinding.MaxReceivedMessageSize = int.MaxValue;
				tcpBinding.ReaderQuotas = quotas;
				tcpBinding.Security.Mode = SecurityMode.None; 
				tcpBinding.ReceiveTimeout = new System.TimeSpan(0, 2, 0);   // 2 min for receive
				host.AddServiceEndpoint(typeof(IAocDaySyncService), tcpBinding, proxyUri);
				((ServiceDebugBehavior)host.Description.Behaviors[typeof(ServiceDebugBehavior)]).IncludeExceptionDetailInFaults = true;
				host.Open();
				Logger.WriteInfo("Listen at " + proxyUri.AbsoluteUri);
				Console.WriteLine("enter 'quit' to exit");
				string line;
				// Loops until a line reading quit, in any case and with any surrounding spaces, is
				// entered; leaving the using block disposes the host and closes the listener.
				while ("quit" != ((line = Console.ReadLine()) ?? "").Trim().ToLower())
				{
					// input closed (e.g. started in the background): serve until the process is stopped
					if (line == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
				}
			} // will close on exit

		}
		#endregion

		#region master 
		public void MasterMain() {
			Logger.WriteInfo("run MasterMain");
			CleanPackageDirectory();
			serviceClient_ = FactorySyncService(Context);
			SyncAll(); 
		}
		public static IAocDaySyncService FactorySyncService(DbSyncContext context) {
			IAocDaySyncService svc = null;
			if (context.ConnectedTo == "A-online") {
				svc = new AocDayWebServiceClient( context.Uri.ToString() );
			} else {
				svc = AocDayWcfClient.Create(context.Uri.ToString());
			}
			return svc;
		}
		private void SyncAll() {
			Logger.WriteInfo("sync all");
			// One try covers all connections, so a failure on one connection skips every
			// connection after it.
			try {
				foreach (string name in Context.Connections) {
					Logger.WriteInfo("sync for connection: "+name);
					SyncDb(name);
				} 
			} 
			//Soap == wevservice fail excption
			catch (SoapException exc) {
				AocDaySyncApp.LogError(exc, "Error encountered at aoc webservice");
			}  
			catch (WebException exc) {
				AocDaySyncApp.LogError(exc, "Failed to connect aoc webservice: " + Context.Uri.ToString());
			} 
			catch(FaultException exc) {
				AocDaySyncApp.LogError(exc, "Error encountered at proxy: "+exc.Code.Name);
			} 
			catch (CommunicationException exc) {
				AocDaySyncApp.LogError(exc, "Failed to connect proxy: " + Context.Uri.ToString());
				serviceClient_ = FactorySyncService(Context);
			} 
			catch (Exception exc)   {
				Logger.WriteError("Failed to handle package file");
				throw exc;
			} 
		}
		private void SyncDb(string name) {
			AocSyncSql db = Context.GetSyncQ(name);
			Logger.WriteInfo("quering packages...");
			Package lastPackage = serviceClient_.GetLastPackage();
			if (lastPackage == null)  {
				Logger.WriteError("No packages found on server");
				return;
			} 
			int lastPackageId = lastPackage.UpdateId; 
			int lastId = db.GetLastPackageId();
			Logger.WriteInfo("dbsync identity '{0}': server = {1}, local = {2}", name, lastPackageId, lastId);
			// Example: with the server at 12 and local at 9, this calls GetPackagesForUpdate(9, 3)
			// and expects ids 10, 11 and 12 in that order.
			if (lastPackageId > lastId) { 
				int startPkgId = lastId;
				int length = lastPackageId - lastId;
				Package[] packages = serviceClient_.GetPackagesForUpdate(startPkgId, length);
				foreach (Package pkg in packages) {
					// The local maximum is re-read for each package, so the previous package's
					// script must have added its row to Packages; any gap or repeat stops the sync
					// with an exception.
					lastId = db.GetLastPackageId();  
					if (pkg.UpdateId != lastId + 1)
						throw new Exception(string.Format(@"internal error - problem with local/remote packages {0}/{1}", lastId, pkg.UpdateId));
					// Emptied before each package because Download opens its file with CreateNew,
					// which fails if the file already exists.
					CleanPackageDirectory();
					int pkgid = pkg.UpdateId;
					Logger.WriteInfo("START import daily " + pkgid.ToString() + " for " +name);
					string pwd = Environment.CurrentDirectory;

					try {
						// Download and Unpack use relative paths, so they work inside pkg. The
						// current directory is process-wide, so the finally block puts it back
						// even on failure.
						Environment.CurrentDirectory = "pkg";
						Download(pkgid);
						Unpack(pkgid);
						if (!Context.GetSqlScriptCommand(name)
							.Execute(this))
							 throw new Exception("fail to update package " + pkgid);

					} catch (Exception exc) {
						Logger.WriteError("fail update {0}", pkgid);
						Logger.WriteError("bad: " + exc);
						throw exc;
					}  finally {
						Environment.CurrentDirectory = pwd; 
					}
					CleanPackageDirectory();
					Logger.WriteInfo("END import daily " + pkgid + " for " +name);
				}
			}
		}
		private DailyCommand CreateCommand(int id) {
			string fname = GetPackageName(id);
			XmlSerializer serial = new XmlSerializer(typeof(SqlScriptCommand));
			DailyCommand inst = null;
			using (XmlTextReader rd = new XmlTextReader(fname + ".xml")) {
				inst = (DailyCommand)serial.Deserialize(rd);
				rd.Close();
			}
			return inst;
		}
		private void Download(int id) {
			Logger.WriteInfo("Downloading package {0}", id);
			byte[] buff = serviceClient_.GetFile(id);
			if (buff != null) { Logger.WriteInfo("receive " + buff.Length); }
			string filename = string.Format("aocday_{0}.pkg", id);
			Logger.WriteInfo("save to {0}\\{1}", Environment.CurrentDirectory, filename);
			using (FileStream os = new FileStream(filename, FileMode.CreateNew, FileAccess.Write)) {
				os.Write(buff, 0, buff.Length);
				os.Flush();
				os.Close();
			}
		}
		private void Unpack(int id) {
			string unpackedDirectory = string.Format("aocday_{0}", id);
			string zipFile = unpackedDirectory + ".pkg";
			Logger.WriteInfo("unpack {0}", unpackedDirectory);
			Zip.Decompress(zipFile, null);
			// Logs every file now in the current directory with its size in KB to two decimals,
			// e.g. 1536 bytes shows as 1.5.
			foreach (string f in Directory.GetFiles(@".\" )){
				FileInfo fi = new FileInfo(f);
				Logger.WriteInfo("unpack {0}  {1} Kb  ooo", fi.Name, Math.Round(fi.Length/1024.0,2) ) ;

			}
		}
		private void CleanPackageDirectory()
		{
			string dirname = "pkg";
			// A missing pkg directory is only created; an existing one is emptied. The relative
			// name resolves against the current directory at the time of the call.
			if (!Directory.Exists(dirname)) { Directory.CreateDirectory(dirname); return; }
			Sys.EmptyDir(dirname);
		}
		private string GetPackageName(int id) { return string.Format("aocday_{0}", id); }
		#endregion
	}
}
