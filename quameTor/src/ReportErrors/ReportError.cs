/*
 * SOAP client proxy for the remote error-report service; AppUtilities.ReportError creates an
 * instance and calls the synchronous ReportSystemException. The constructor picks the endpoint,
 * and each operation method passes its five arguments, in order, as the parameters of the
 * ReportSystemException web operation.
 */
namespace quameTor.ReportErrors {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Web.Services;
    
    
    [System.Web.Services.WebServiceBindingAttribute(Name="ReportErrorSoap", Namespace="https://reports.example/WebServices/ReportErrors/")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ReportError : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public ReportError() {
            // Every new instance posts to this endpoint, or to ReportErrorsUrl in
            // dorvedorTime.exe.config when it is set. Setting Url after construction redirects
            // only that instance.
            this.Url = "https://reports.example/webservices/reporterrors/reporterror.asmx";
            string strUrl = AppUtilities.SystemConfig.ReadSetting("ReportErrorsUrl");
            // An empty setting keeps the built-in endpoint.
            if (strUrl.Length > 0) {
                this.Url = strUrl;
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://reports.example/WebServices/ReportErrors/ReportSystemException", RequestNamespace="https://reports.example/WebServices/ReportErrors/", ResponseNamespace="https://reports.example/WebServices/ReportErrors/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReportSystemException(string Password, string strAppSource, string strVersion, string strErrorMsg, string strStackTrace) {
            // Invoke blocks until the service replies; a transport failure or SOAP fault surfaces
            // as an exception to the caller, which AppUtilities.ReportError discards.
            this.Invoke("ReportSystemException", new object[] {
                        Password,
                        strAppSource,
                        strVersion,
                        strErrorMsg,
                        strStackTrace});
        }
        
        public System.IAsyncResult BeginReportSystemException(string Password, string strAppSource, string strVersion, string strErrorMsg, string strStackTrace, System.AsyncCallback callback, object asyncState) {
            // Starts the same call without blocking; the returned IAsyncResult, also given to the
            // callback, must be passed to EndReportSystemException to finish it.
            return this.BeginInvoke("ReportSystemException", new object[] {
                        Password,
                        strAppSource,
                        strVersion,
                        strErrorMsg,
                        strStackTrace}, callback, asyncState);
        }
        
        public void EndReportSystemException(System.IAsyncResult asyncResult) {
            // EndInvoke waits for completion and rethrows any failure from the call, so a fault in
            // the asynchronous path appears here.
            this.EndInvoke(asyncResult);
        }
    }
}
