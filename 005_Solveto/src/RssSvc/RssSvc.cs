/*
 * SOAP client for a service with one operation, FindUrls, offered as a blocking call and as a
 * Begin/End pair; both send name and url in that order and return the response content as an
 * XmlNode. Its endpoint comes from the application settings through Redir.GetConfig, falling back
 * to a built-in default.
 */
namespace Solveto.RssSvc {
	using System;
	using System.Diagnostics;
	using System.Xml.Serialization;
	using System.Web.Services.Protocols;
	using System.ComponentModel;
	
	
	/// <remarks/>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="RssSvcSoap", Namespace="http://vendor.example/Rss/WebServices/")]
	public class RssSvc : System.Web.Services.Protocols.SoapHttpClientProtocol {
		
		/// <remarks/>
		public RssSvc() {
			// Endpoint from the settings, else the default; a caller can set Url before invoking.
			this.Url = Solveto.Web.Services.Corp.Redir.GetConfig(@"Solveto.RssSvc.Url", "http://www.vendor.example/Rss/RssSvc.asmx");
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor.example/Rss/WebServices/FindUrls", RequestNamespace="http://vendor.example/Rss/WebServices/", ResponseNamespace="http://vendor.example/Rss/WebServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public System.Xml.XmlNode FindUrls(string name, string url) {
			// Invoke pairs the array with the parameters of FindUrls by position, so name must
			// stay ahead of url here and in BeginFindUrls.
			object[] results = this.Invoke("FindUrls", new object[] {
				name,
				url});
			return ((System.Xml.XmlNode)(results[0]));
		}
		
		/// <remarks/>
		public System.IAsyncResult BeginFindUrls(string name, string url, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("FindUrls", new object[] {
				name,
				url}, callback, asyncState);
		}
		
		/// <remarks/>
		public System.Xml.XmlNode EndFindUrls(System.IAsyncResult asyncResult) {
			// EndInvoke waits for completion and rethrows any failure; the result is element 0, as
			// in FindUrls.
			object[] results = this.EndInvoke(asyncResult);
			return ((System.Xml.XmlNode)(results[0]));
		}
	}
}
