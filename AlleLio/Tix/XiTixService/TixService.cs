using System;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace AlleLio.Tix.XiTixService
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="TixServiceSoap", Namespace="http://tix.allelio.example/")]
    public class TixService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback TixWithdrawOperationCompleted;
        
        private System.Threading.SendOrPostCallback SwitchOperationCompleted;
        
        private System.Threading.SendOrPostCallback TixSessionOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public TixService() {
            this.Url = "http://localhost/TixService/TixService.asmx";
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
        
        /// <remarks/>
        public event TixWithdrawCompletedEventHandler TixWithdrawCompleted;
        
        /// <remarks/>
        public event SwitchCompletedEventHandler SwitchCompleted;
        
        /// <remarks/>
        public event TixSessionCompletedEventHandler TixSessionCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tix.allelio.example/TixWithdraw", RequestNamespace="http://tix.allelio.example/", ResponseNamespace="http://tix.allelio.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] TixWithdraw([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] l_Request) {
            object[] results = this.Invoke("TixWithdraw", new object[] {
                        l_Request});
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTixWithdraw(byte[] l_Request, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TixWithdraw", new object[] {
                        l_Request}, callback, asyncState);
        }
        
        /// <remarks/>
        public byte[] EndTixWithdraw(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public void TixWithdrawAsync(byte[] l_Request) {
            this.TixWithdrawAsync(l_Request, null);
        }
        
        /// <remarks/>
        public void TixWithdrawAsync(byte[] l_Request, object userState) {
            if ((this.TixWithdrawOperationCompleted == null)) {
                this.TixWithdrawOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTixWithdrawOperationCompleted);
            }
            this.InvokeAsync("TixWithdraw", new object[] {
                        l_Request}, this.TixWithdrawOperationCompleted, userState);
        }
        
        private void OnTixWithdrawOperationCompleted(object arg) {
            if ((this.TixWithdrawCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TixWithdrawCompleted(this, new TixWithdrawCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tix.allelio.example/Switch", RequestNamespace="http://tix.allelio.example/", ResponseNamespace="http://tix.allelio.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Switch([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] l_Request) {
            object[] results = this.Invoke("Switch", new object[] {
                        l_Request});
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSwitch(byte[] l_Request, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Switch", new object[] {
                        l_Request}, callback, asyncState);
        }
        
        /// <remarks/>
        public byte[] EndSwitch(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public void SwitchAsync(byte[] l_Request) {
            this.SwitchAsync(l_Request, null);
        }
        
        /// <remarks/>
        public void SwitchAsync(byte[] l_Request, object userState) {
            if ((this.SwitchOperationCompleted == null)) {
                this.SwitchOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSwitchOperationCompleted);
            }
            this.InvokeAsync("Switch", new object[] {
                        l_Request}, this.SwitchOperationCompleted, userState);
        }
        
        private void OnSwitchOperationCompleted(object arg) {
            if ((this.SwitchCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SwitchCompleted(this, new SwitchCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tix.allelio.example/TixSession", RequestNamespace="http://tix.allelio.example/", ResponseNamespace="http://tix.allelio.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] TixSession([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] l_Request) {
            object[] results = this.Invoke("TixSession", new object[] {
                        l_Request});
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTixSession(byte[] l_Request, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TixSession", new object[] {
                        l_Request}, callback, asyncState);
        }
        
        /// <remarks/>
        public byte[] EndTixSession(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public void TixSessionAsync(byte[] l_Request) {
            this.TixSessionAsync(l_Request, null);
        }
        
        /// <remarks/>
        public void TixSessionAsync(byte[] l_Request, object userState) {
            if ((this.TixSessionOperationCompleted == null)) {
                this.TixSessionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTixSessionOperationCompleted);
            }
            this.InvokeAsync("TixSession", new object[] {
                        l_Request}, this.TixSessionOperationCompleted, userState);
        }
        
        private void OnTixSessionOperationCompleted(object arg) {
            if ((this.TixSessionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TixSessionCompleted(this, new TixSessionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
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
}
