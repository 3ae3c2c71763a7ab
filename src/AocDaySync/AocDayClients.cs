/* תקשורת מול. שרת */
using System.Web.Services.Protocols; 
using System.ServiceModel;
using System.Xml;

namespace AocDaySync
{
    /// <summary>
    /// Adapts the SOAP proxy AocdayWS to IAocDaySyncService: its inherited GetLastPackage,
    /// GetPackagesForUpdate and GetFile satisfy the interface, and the constructor replaces the
    /// proxy's default Url with the given one.
    /// </summary>
    public class AocDayWebServiceClient : AocdayWS, IAocDaySyncService
    {
        public AocDayWebServiceClient(string url) : base() { this.Url = url;}
    }



    /// <summary>
    /// WCF client whose three operations forward straight to the channel that ClientBase opens for
    /// IAocDaySyncService.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()] 
    class  AocDayWcfClient : System.ServiceModel.ClientBase<IAocDaySyncService>, IAocDaySyncService {
        
        public AocDayWcfClient() {
        }
        
        public AocDayWcfClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AocDayWcfClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AocDayWcfClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AocDayWcfClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Package GetLastPackage() {
            return base.Channel.GetLastPackage();
        }
        
        public Package[] GetPackagesForUpdate(int startPkgId, int length) {
            return base.Channel.GetPackagesForUpdate(startPkgId, length);
        }
        
        public byte[] GetFile(int pkgId) {
            return base.Channel.GetFile(pkgId);
        }

		/// <summary>
		/// Builds a client for an explicit address without configuration. Message size and array
		/// length quotas are raised to int.MaxValue so GetFile can return a whole package in one
		/// message. Security is off, matching the binding DBSync.ProxyMain listens with.
		/// </summary>
		public  static AocDayWcfClient Create(string uri) {
			XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas();
			quotas.MaxArrayLength = int.MaxValue;
			NetTcpBinding tcpBinding = new NetTcpBinding();
			tcpBinding.MaxReceivedMessageSize = int.MaxValue;
			tcpBinding.ReaderQuotas = quotas;
			tcpBinding.Security.Mode = SecurityMode.None;
			EndpointAddress endpointAddress = new EndpointAddress(uri);
			return new AocDayWcfClient(tcpBinding, endpointAddress);
		}
    }
}
