#pragma warning disable 1591

using System;
using System.Web.Services;
using System.Diagnostics;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AocdayWSSoap", Namespace="http://tempuri.org/")]
    public partial class AocdayWS : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetLastPackageOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPackagesForUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileOperationCompleted;

        /// <remarks/>
        public AocdayWS() {
            this.Url = "http://localhost:52365/WebSite1/AocdayWS.asmx";
        }
        
        /// <remarks/>
        public event GetLastPackageCompletedEventHandler GetLastPackageCompleted;
        
        /// <remarks/>
        public event GetPackagesForUpdateCompletedEventHandler GetPackagesForUpdateCompleted;
        
        /// <remarks/>
        public event GetFileCompletedEventHandler GetFileCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetLastPackage", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Package GetLastPackage() {
            object[] results = this.Invoke("GetLastPackage", new object[0]);
            return ((Package)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetLastPackage(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetLastPackage", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public Package EndGetLastPackage(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Package)(results[0]));
        }
        
        /// <remarks/>
        public void GetLastPackageAsync() {
            this.GetLastPackageAsync(null);
        }
        
        /// <remarks/>
        public void GetLastPackageAsync(object userState) {
            if ((this.GetLastPackageOperationCompleted == null)) {
                this.GetLastPackageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLastPackageOperationCompleted);
            }
            this.InvokeAsync("GetLastPackage", new object[0], this.GetLastPackageOperationCompleted, userState);
        }
        
        private void OnGetLastPackageOperationCompleted(object arg) {
            if ((this.GetLastPackageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLastPackageCompleted(this, new GetLastPackageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetPackagesForUpdate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Package[] GetPackagesForUpdate(int lastId, int max) {
            object[] results = this.Invoke("GetPackagesForUpdate", new object[] {
                        lastId,
                        max});
            return ((Package[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetPackagesForUpdate(int lastId, int max, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetPackagesForUpdate", new object[] {
                        lastId,
                        max}, callback, asyncState);
        }
        
        /// <remarks/>
        public Package[] EndGetPackagesForUpdate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Package[])(results[0]));
        }
        
        /// <remarks/>
        public void GetPackagesForUpdateAsync(int lastId, int max) {
            this.GetPackagesForUpdateAsync(lastId, max, null);
        }
        
        /// <remarks/>
        public void GetPackagesForUpdateAsync(int lastId, int max, object userState) {
            if ((this.GetPackagesForUpdateOperationCompleted == null)) {
                this.GetPackagesForUpdateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetPackagesForUpdateOperationCompleted);
            }
            this.InvokeAsync("GetPackagesForUpdate", new object[] {
                        lastId,
                        max}, this.GetPackagesForUpdateOperationCompleted, userState);
        }
        
        private void OnGetPackagesForUpdateOperationCompleted(object arg) {
            if ((this.GetPackagesForUpdateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetPackagesForUpdateCompleted(this, new GetPackagesForUpdateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetFile", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] GetFile(int id) {
            object[] results = this.Invoke("GetFile", new object[] {
                        id});
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetFile(int id, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetFile", new object[] {
                        id}, callback, asyncState);
        }
        
        /// <remarks/>
        public byte[] EndGetFile(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public void GetFileAsync(int id) {
            this.GetFileAsync(id, null);
        }
        
        /// <remarks/>
        public void GetFileAsync(int id, object userState) {
            if ((this.GetFileOperationCompleted == null)) {
                this.GetFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetFileOperationCompleted);
            }
            this.InvokeAsync("GetFile", new object[] {
                        id}, this.GetFileOperationCompleted, userState);
        }
        
        private void OnGetFileOperationCompleted(object arg) {
            if ((this.GetFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetFileCompleted(this, new GetFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Package {
        
        private int updateIdField;
        
        private System.DateTime timeStampField;
        
        private string descriptionField;
        
        /// <remarks/>
        public int UpdateId {
            get {
                return this.updateIdField;
            }
            set {
                this.updateIdField = value;
            }
        }

        /// <remarks/>
        public System.DateTime TimeStamp {
            get {
                return this.timeStampField;
            }
            set {
                this.timeStampField = value;
            }
        }
        
        /// <remarks/>
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetLastPackageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetLastPackageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public Package Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((Package)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetPackagesForUpdateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetPackagesForUpdateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public Package[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((Package[])(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetFileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetFileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public byte[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((byte[])(this.results[0]));
            }
        }
    }

#pragma warning restore 1591
