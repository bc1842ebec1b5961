#pragma warning disable 1591

namespace DaltaTro.PegaCEP {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CEP_ServiceBinding", Namespace="urn:CEP_Service")]
    public class CEP_Service : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetCEPOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public CEP_Service() {
            this.Url = "http://cepservice.example/ws/cep_service.php";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event GetCEPCompletedEventHandler GetCEPCompleted;
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:CEP_Service#getcep", RequestNamespace="urn:CEP_Service", ResponseNamespace="urn:CEP_Service")]
        [return: System.Xml.Serialization.SoapElementAttribute("retorno")]
        public string GetCEP(string cep) {
            object[] results = this.Invoke("GetCEP", new object[] {
                        cep});
            return ((string)(results[0]));
        }
        
        public void GetCEPAsync(string cep) {
            this.GetCEPAsync(cep, null);
        }
        
        public void GetCEPAsync(string cep, object userState) {
            if ((this.GetCEPOperationCompleted == null)) {
                this.GetCEPOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCEPOperationCompleted);
            }
            this.InvokeAsync("GetCEP", new object[] {
                        cep}, this.GetCEPOperationCompleted, userState);
        }
        
        private void OnGetCEPOperationCompleted(object arg) {
            if ((this.GetCEPCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCEPCompleted(this, new GetCEPCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void GetCEPCompletedEventHandler(object sender, GetCEPCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetCEPCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetCEPCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}

#pragma warning restore 1591
