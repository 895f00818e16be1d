/*
 * Calls a remote SOAP web service to report an application exception. The proxy uses a built-in
 * endpoint unless the ReportErrorsUrl app setting overrides it. It sends a password, the
 * application source, the version, the message and the stack trace, either as a blocking call or
 * through a Begin/End pair.
 */
namespace dralaLio.ReportErrors {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ReportErrorSoap", Namespace="https://reports.example/WebServices/ReportErrors/")]
    public class ReportError : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// The built-in address is set first, so it stays in effect when ReportErrorsUrl is empty;
        /// only a non-empty setting replaces it.
        /// </summary>
        public ReportError() {
            this.Url = "https://reports.example/webservices/reporterrors/reporterror.asmx";
            string strUrl = SharedState.AppConfig.ReadSetting("ReportErrorsUrl");
            if (strUrl.Length > 0) {
                this.Url = strUrl;
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://reports.example/WebServices/ReportErrors/ReportSystemException", RequestNamespace="https://reports.example/WebServices/ReportErrors/", ResponseNamespace="https://reports.example/WebServices/ReportErrors/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReportSystemException(string Password, string strAppSource, string strVersion, string strErrorMsg, string strStackTrace) {
            // Invoke serialises this array into the wrapped, literal SOAP body in this order, so
            // the order must match the parameter list of the service operation; a fault returned
            // by the service surfaces here as an exception.
            this.Invoke("ReportSystemException", new object[] {
                        Password,
                        strAppSource,
                        strVersion,
                        strErrorMsg,
                        strStackTrace});
        }
        
        /// <summary>
        /// Starts the same call without blocking; the caller must pass the returned IAsyncResult to
        /// EndReportSystemException to finish the call and see any error.
        /// </summary>
        public System.IAsyncResult BeginReportSystemException(string Password, string strAppSource, string strVersion, string strErrorMsg, string strStackTrace, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReportSystemException", new object[] {
                        Password,
                        strAppSource,
                        strVersion,
                        strErrorMsg,
                        strStackTrace}, callback, asyncState);
        }
        
        public void EndReportSystemException(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
    }
}
