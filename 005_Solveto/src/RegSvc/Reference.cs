/*
 * Client proxy for a registration SOAP service, plus the result type it deserializes. Each
 * operation comes in three forms. A blocking method calls Invoke and casts element 0 of the
 * returned array. A Begin/End pair over BeginInvoke/EndInvoke yields the same result once End is
 * given the IAsyncResult from Begin. The three ValidateUser variants return an OrderState that
 * XmlSerializer fills from the response. The AppMessage operations send text or raw XML, and
 * AppMessageXml2 also returns XML. The constructor sets the endpoint, and Url can be replaced
 * before any call.
 */
namespace Solveto.RegSvc {
	using System.Diagnostics;
	using System.Xml.Serialization;
	using System;
	using System.Web.Services.Protocols;
	using System.Web.Services;
	
	
	/// <remarks/>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="RegSvcSoap", Namespace="http://vendor.example/Regist")]
	public class RegSvc : System.Web.Services.Protocols.SoapHttpClientProtocol {
		
		/// <remarks/>
		public RegSvc() {
			// This is only the default endpoint: Reg, which derives from this class, overwrites
			// Url in its own constructor, which runs after this one.
			this.Url = "http://www.vendor.example/Regist/RegSvc.asmx";
		}
		

		/// <remarks/>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor.example/Regist/ValidateUser", RequestNamespace="http://vendor.example/Regist", ResponseNamespace="http://vendor.example/Regist", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public OrderState ValidateUser(Mode mode, string prod, string mail, string key, int id, string appVer, string appCfgVer) {
			// Invoke looks up this method by name and pairs the array with its declared parameters
			// by position, so the element order must stay identical to the signature; a parameter
			// that is added or moved has to change here, in the signature and in BeginValidateUser
			// alike.
			object[] results = this.Invoke("ValidateUser", new object[] {
				mode,
				prod,
				mail,
				key,
				id,
				appVer,
				appCfgVer});
			// The wrapped response carries the return value as element 0; transport failures and
			// SOAP faults come out of Invoke as WebException or SoapException before this cast
			// runs.
			return ((OrderState)(results[0]));
		}
		
		/// <remarks/>
		public System.IAsyncResult BeginValidateUser(Mode mode, string prod, string mail, string key, int id, string appVer, string appCfgVer, System.AsyncCallback callback, object asyncState) {
			// Returns at once; callback is run with an IAsyncResult whose AsyncState is
			// asyncState, and EndValidateUser must be called with that same object to obtain the
			// OrderState.
			return this.BeginInvoke("ValidateUser", new object[] {
				mode,
				prod,
				mail,
				key,
				id,
				appVer,
				appCfgVer}, callback, asyncState);
		}
		
		/// <remarks/>
		public OrderState EndValidateUser(System.IAsyncResult asyncResult) {
			// EndInvoke waits if the call is still running and rethrows any failure the request
			// hit, so errors of an asynchronous call surface here, not in Begin.
			object[] results = this.EndInvoke(asyncResult);
			return ((OrderState)(results[0]));
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor.example/Regist/ValidateUser2", RequestNamespace="http://vendor.example/Regist", ResponseNamespace="http://vendor.example/Regist", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public OrderState ValidateUser2(Mode mode, string prod, string mail, string key, int id, string macid, string OSVersion, string IEVersion, string appVer, string appCfgVer) {
			// Same request as ValidateUser with macid, OSVersion and IEVersion inserted between id
			// and appVer; it is sent under its own SOAP action and request element name, and the
			// array positions must follow the signature exactly.
			object[] results = this.Invoke("ValidateUser2", new object[] {
				mode,
				prod,
				mail,
				key,
				id,
				macid,
				OSVersion,
				IEVersion,
				appVer,
				appCfgVer});
			return ((OrderState)(results[0]));
		}

		/// <remarks/>
		public System.IAsyncResult BeginValidateUser2(Mode mode, string prod, string mail, string key, int id, string macid, string OSVersion, string IEVersion, string appVer, string appCfgVer, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("ValidateUser2", new object[] {
				mode,
				prod,
				mail,
				key,
				id,
				macid,
				OSVersion,
				IEVersion,
				appVer,
				appCfgVer}, callback, asyncState);
		}
		
		/// <remarks/>
		public OrderState EndValidateUser2(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((OrderState)(results[0]));
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor.example/Regist/ValidateUser3", RequestNamespace="http://vendor.example/Regist", ResponseNamespace="http://vendor.example/Regist", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public OrderState ValidateUser3(int lcid, Mode mode, string prod, string mail, string key, int id, string macid, string OSVersion, string IEVersion, string appVer, string appCfgVer) {
			// lcid comes first, ahead of mode, so every later value sits one place further on than
			// in ValidateUser2.
			object[] results = this.Invoke("ValidateUser3", new object[] {
				lcid,
				mode,
				prod,
				mail,
				key,
				id,
				macid,
				OSVersion,
				IEVersion,
				appVer,
				appCfgVer});
			return ((OrderState)(results[0]));
		}
		
		/// <remarks/>
		public System.IAsyncResult BeginValidateUser3(int lcid, Mode mode, string prod, string mail, string key, int id, string macid, string OSVersion, string IEVersion, string appVer, string appCfgVer, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("ValidateUser3", new object[] {
				lcid,
				mode,
				prod,
				mail,
				key,
				id,
				macid,
				OSVersion,
				IEVersion,
				appVer,
				appCfgVer}, callback, asyncState);
		}
		
		/// <remarks/>
		public OrderState EndValidateUser3(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((OrderState)(results[0]));
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor.example/Regist/AppMessage", RequestNamespace="http://vendor.example/Regist", ResponseNamespace="http://vendor.example/Regist", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void AppMessage(string p, string x) {
			// No return value is expected: the result array from Invoke is dropped, and only
			// failures reach the caller, as exceptions.
			this.Invoke("AppMessage", new object[] {
				p,
				x});
		}
		
		/// <remarks/>
		public System.IAsyncResult BeginAppMessage(string p, string x, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("AppMessage", new object[] {
				p,
				x}, callback, asyncState);
		}
		
		/// <remarks/>
		public void EndAppMessage(System.IAsyncResult asyncResult) {
			// Still needed although nothing is returned, because it completes the call and
			// rethrows any error the request hit.
			this.EndInvoke(asyncResult);
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor.example/Regist/AppMessageXml", RequestNamespace="http://vendor.example/Regist", ResponseNamespace="http://vendor.example/Regist", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void AppMessageXml(System.Xml.XmlNode node) {
			// The XmlNode is written as literal XML inside the parameter element instead of being
			// mapped as a typed object.
			this.Invoke("AppMessageXml", new object[] {
				node});
		}
		
		/// <remarks/>
		public System.IAsyncResult BeginAppMessageXml(System.Xml.XmlNode node, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("AppMessageXml", new object[] {
				node}, callback, asyncState);
		}
		
		/// <remarks/>
		public void EndAppMessageXml(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor.example/Regist/AppMessageXml2", RequestNamespace="http://vendor.example/Regist", ResponseNamespace="http://vendor.example/Regist", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public System.Xml.XmlNode AppMessageXml2(System.Xml.XmlNode node) {
			object[] results = this.Invoke("AppMessageXml2", new object[] {
				node});
			// The response content is handed back as an XmlNode with no typed mapping, so reading
			// its structure is left to the caller.
			return ((System.Xml.XmlNode)(results[0]));
		}
		
		/// <remarks/>
		public System.IAsyncResult BeginAppMessageXml2(System.Xml.XmlNode node, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("AppMessageXml2", new object[] {
				node}, callback, asyncState);
		}
		
		/// <remarks/>
		public System.Xml.XmlNode EndAppMessageXml2(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((System.Xml.XmlNode)(results[0]));
		}
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://vendor.example/Regist")]
	public class OrderState {
		
		/// <remarks/>
		public StateValues State;
		
		/// <remarks/>
		public string StateDetail;
		
		/// <remarks/>
		public System.DateTime Expire;

        /// <remarks/>
        public System.DateTime Now;
		
		/// <remarks/>
		public int id;
		
		/// <remarks/>
		public System.Xml.XmlElement appSettings;
	}
}
