/*
 * Wraps one WebRequest and fetches its response lazily, caching the body as bytes and as decoded
 * text so it can be read many times as a stream, a string, an XmlDocument or an XPathDocument.
 * Open calls Close before it stores a new request, which drops the cached buffer, string, response
 * and content type, so every cached value belongs to the current request. A request built from a
 * URL takes its credentials, proxy, timeout and user agent from the previous request, or gets the
 * default proxy and a 60-second timeout. RSS discovery parses an HTML response as XML, runs link
 * and anchor XPath queries in a fixed order, packs confirmed feeds into an OPML element and falls
 * back to a remote service.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Xml.XPath;
using Solveto;
using Solveto.Windows.Forms;
using Solveto.Text;
using Solveto.Xml;

namespace Solveto.Net {
	/// <summary>
	/// WebLoader encapsulates WebRequest and WebResponse for easier use.
	/// </summary>
	public class WebLoader: IDisposable {
		/// <summary>
		/// Shared static instance; because Open discards the previous response and caches, all
		/// callers that use it share one current request.
		/// </summary>
		public static WebLoader Default = new WebLoader();

		public WebLoader() {
		}

		public WebLoader(string url) {
			Open(url);
		}

		public WebLoader(Uri uri) {
			Open(uri);
		}

		public WebLoader(WebRequest request) {
			Open(request);
		}

		public virtual void Dispose() {
			Close();
		}


		public void Open(string url) {
			Open(AutoCorrectUri(url));
		}

		public static Uri AutoCorrectUri(string url) {
			try {
				return new Uri(url);
			} catch (UriFormatException) {
				return new Uri("http://" + url);
			}
		}

		public void Open(Uri uri) {
			// CreateRequest runs before Open(WebRequest) calls Close, so CopySettingsTo still sees
			// the previous Request.
			Open(CreateRequest(uri));
		}

		public void Open(WebRequest request) {
			// Closing first keeps an old response or cached body from being paired with the new
			// request.
			Close();
			Request = request;
		}

		public WebRequest Request = null;
		private WebResponse _Response = null;
		private byte[] ResponseBuffer = null;
		private string ResponseString = null;
		private Encoding DefaultEncoding = null;
		private WebRequest CreateRequest(Uri uri) {
			WebRequest req = WebRequest.Create(uri);
			CopySettingsTo(req);
			return req;
		}
		/// <summary>
		/// With a previous request, copies credentials, connection group, pre-authentication, proxy
		/// and timeout, and copies UserAgent only when both requests are HTTP; with none, applies
		/// the default proxy and a 60000 ms timeout.
		/// </summary>
		private void CopySettingsTo(WebRequest req) {
			WebRequest other = Request;
			if(other != null) {
				req.Credentials = other.Credentials;
				req.ConnectionGroupName = other.ConnectionGroupName;
				req.PreAuthenticate = other.PreAuthenticate;
				req.Proxy = other.Proxy;
				req.Timeout = other.Timeout;
				HttpWebRequest httpReq = req as HttpWebRequest;
				HttpWebRequest httpOther = other as HttpWebRequest;
				if(httpReq != null && httpOther != null) {
					httpReq.UserAgent = httpOther.UserAgent;
				}
			} else {
				DefaultProxy.Initialize(req);
				req.Timeout = 60000; // increase it to 60 seconds.
			}
		}
		/// <summary>
		/// The same copy for a web service client; without a previous request only the default
		/// proxy is applied and the client keeps its own timeout.
		/// </summary>
		private void CopySettingsTo(System.Web.Services.Protocols.HttpWebClientProtocol req) {
			WebRequest other = Request;
			if(other != null) {
				req.Credentials = other.Credentials;
				req.ConnectionGroupName = other.ConnectionGroupName;
				req.PreAuthenticate = other.PreAuthenticate;
				req.Proxy = other.Proxy;
				req.Timeout = other.Timeout;
			} else {
				DefaultProxy.Initialize(req);
			}
		}
		
		public bool IsHttpWebRequest {
			get {
				return Request is HttpWebRequest;
			}
		}

		/// <summary>
		/// The getter returns null for a non-HTTP request; the setter casts, so it throws
		/// InvalidCastException for a non-HTTP request and NullReferenceException when no request
		/// is open.
		/// </summary>
		public string UserAgent {
			get {
				HttpWebRequest hwr = Request as HttpWebRequest;
				if(hwr == null) {
					return null;
				} else {
					return hwr.UserAgent;
				}
			}
			set {
				((HttpWebRequest) Request).UserAgent = value;
			}
		}
	
		/// <summary>
		/// Fetched once and kept until Close; Request.GetResponse may throw WebException, which
		/// GetHttpStatusCode and HandleError interpret.
		/// </summary>
		public WebResponse GetResponse() {
			if(_Response == null) {
				_Response = Request.GetResponse();
			}
			return _Response;
		}

		/// <summary>
		/// Once the body is buffered, each call returns a fresh MemoryStream over it, so it can be
		/// read again; before that it returns the live network stream, which can be read only once.
		/// </summary>
		public Stream GetResponseStream() {
			if(HasResponseLoadedInMemory) {
				return GetResponseMemoryStream();
			} else {
				WebResponse response = GetResponse();
				return response.GetResponseStream();
			}
		}

		public void WriteResponseTo(Stream output) {
			WriteResponseTo(output, 64 * 1024);
		}

		/// <summary>
		/// Copies chunks of up to bufferSize bytes until Read returns 0; the input is closed even
		/// if a write throws, and output is left open for the caller.
		/// </summary>
		public void WriteResponseTo(Stream output, int bufferSize) {
			Stream input = GetResponseStream();
			try {
				byte[] buffer = new byte[bufferSize];
				while(true) {
					int count = input.Read(buffer, 0, bufferSize);
					if(count == 0) {
						break;
					} else {
						output.Write(buffer, 0, count);
					}
				}
			} finally {
				input.Close();
			}
		}

		/// <summary>
		/// Closes response of WebLoader
		/// </summary>
		private void Close() {
			CloseMemory();
			CloseResponse();
		}

		private void CloseResponse() {
			if(_Response != null) {
				_Response.Close();
				_Response = null;
			}
			// The content type is parsed from the response, so it is cleared along with it.
			_contentType = null;
		}
	
		/// <summary>
		/// Returns 0, which matches no named HttpStatusCode, when err is not a WebException or
		/// carries no HTTP response, as with a name lookup failure.
		/// </summary>
		public static HttpStatusCode GetHttpStatusCode(Exception err) {
			WebException webErr = err as WebException;
			if(webErr != null) {
				HttpWebResponse webResponse = webErr.Response as HttpWebResponse;
				if(webResponse != null) {
					return webResponse.StatusCode;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Only status 407 opens the login dialog; it returns true after storing the entered
		/// credential in DefaultProxy, telling the caller a retry may succeed, and false for other
		/// errors or when the dialog gives no credential.
		/// </summary>
		public static bool HandleError(IWin32Window owner, Exception err) {
			HttpStatusCode code = GetHttpStatusCode(err);
			if(code == HttpStatusCode.ProxyAuthenticationRequired) {
				LoginDialog dialog = new LoginDialog();
				try {
					dialog.Text = Resources.GetString("ProxyLoginTitle");
					dialog.ShowDialog(owner);
					NetworkCredential cred = dialog.Credential;
					if(cred != null) {
						DefaultProxy.ProxyCredentials = cred;
						return true;
					}
				} finally {
					if(dialog != null) dialog.Dispose();
				}
			}
			return false;
		}

		private bool HasResponseLoadedInMemory {
			get {
				return ResponseBuffer != null;
			}
		}

		/// <summary>
		/// Reads the whole response through WriteResponseTo into a memory stream that starts at 64
		/// KB; from then on GetResponseStream serves ResponseBuffer, and later calls return at
		/// once.
		/// </summary>
		public void EnsureResponseLoadedInMemory() {
			if(HasResponseLoadedInMemory) return;
			MemoryStream mem = new MemoryStream(64 * 1024);
			try {
				WriteResponseTo(mem);
				ResponseBuffer = mem.ToArray();
			} finally {
				mem.Close();
			}
		}

		/// <summary>
		/// Releases the response held in memory
		/// </summary>
		private void CloseMemory() {
			this.ResponseBuffer = null;
			this.ResponseString = null;
		}

		public byte[] GetResponseBuffer() {
			EnsureResponseLoadedInMemory();
			return ResponseBuffer;
		}

		/// <summary>
		/// Obsolete. Use GetResponseBuffer instead.
		/// </summary>
		[ System.Obsolete("Use GetResponseBuffer() instead") ]
		public byte[] GetResultBuffer() {
			return GetResponseBuffer();
		}

		public MemoryStream GetResponseMemoryStream() {
			return new MemoryStream(GetResponseBuffer());
		}

		/// <summary>
		/// Decodes the buffered bytes once per request and caches the text until Close.
		/// </summary>
		public string GetResponseString() {
			if(ResponseString != null) {
				return ResponseString;
			}
			Encoding encoding = GetResponseEncoding();
			ResponseString = encoding.GetString(GetResponseBuffer());
			return ResponseString;
		}

		/// <summary>
		/// Obsolete. Use GetResponseString instead.
		/// </summary>
		[ System.Obsolete("Use GetResponseString() instead") ]
		public string GetResultString() {
			return GetResponseString();
		}

		/// <summary>
		/// Tries in order a charset HtmlReader finds in the bytes of an HTML response, the charset
		/// from the Content-Type header with any exception from it ignored, the DefaultEncoding
		/// field, and finally Encoding.Default.
		/// </summary>
		private Encoding GetResponseEncoding() {
			Encoding encoding;
			if(ContentType.IsHtml) {
				encoding = HtmlReader.GetHtmlEncoding(GetResponseBuffer());
				if(encoding != null) return encoding;
			}
			try {
				encoding = ContentType.Encoding;
				if(encoding != null) return encoding;
			} catch {
			}
			encoding = DefaultEncoding;
			if(encoding != null) return encoding;
			return Encoding.Default;
		}

		private ContentType _contentType;
		/// <summary>
		/// Parsed lazily from the response header, so reading it sends the request if needed.
		/// </summary>
		public ContentType ContentType {
			get {
				if(_contentType == null) {
					WebResponse response = GetResponse();
					_contentType = new ContentType(response.ContentType);
				}
				return _contentType;
			}			
		}

		public string ContentTypeBase {
			get { return ContentType.TypeAndSubType; }
		}

		#region XML related

		public XmlDocument GetHtmlAsXml() {
			string txt = GetResponseString();
			return HtmlReader.CreateXmlDocumentFromString(txt);
		}

		public XPathNavigator GetHtmlAsNavigator() {
			string txt = GetResponseString();
			return HtmlReader.CreateNavigatorFromString(txt);
		}

		/// <summary>
		/// Buffering first lets the body be parsed twice: strictly, then on XmlException through
		/// XmlAutoCorrectStream over a fresh copy of the bytes. An exception from the second
		/// attempt propagates.
		/// </summary>
		public XPathDocument GetXPathDocument() {
			EnsureResponseLoadedInMemory();
			try {
				return GetXPathDocument(false);
			} catch(XmlException) {
				return GetXPathDocument(true);
			}
		}

		private XPathDocument GetXPathDocument(bool fAutoCorrect) {
			Stream input = GetResponseStream();
			XmlAutoCorrectStream autoCorrectedInput = null;
			XmlTextReader reader;
			if(fAutoCorrect) {
				autoCorrectedInput = new XmlAutoCorrectStream(input);
				reader = new XmlTextReader(autoCorrectedInput);
			} else {
				reader = new XmlTextReader(input);
			}
			// Resolvers are cleared and validation is off so DTDs and external entities are not
			// fetched while parsing.
			reader.XmlResolver = null;
			XmlValidatingReader validatingReader = new XmlValidatingReader(reader);
			validatingReader.ValidationType = ValidationType.None;
			validatingReader.XmlResolver = null;
			try {
					return new XPathDocument(validatingReader);
			} finally {
				// Readers and streams are closed in reverse order of creation whether or not
				// parsing succeeded.
				validatingReader.Close();
				reader.Close();
				if(autoCorrectedInput != null) autoCorrectedInput.Close();
				input.Close();
			}
		}

		public XmlDocument GetXmlDocument() {
			EnsureResponseLoadedInMemory();
			try {
				return GetXmlDocument(false);
			} catch(XmlException) {
				return GetXmlDocument(true);
			}
		}

		/// <summary>
		/// Matches the XPathDocument variant but loads an XmlDocument, whose own resolver is
		/// cleared as well.
		/// </summary>
		private XmlDocument GetXmlDocument(bool fAutoCorrect) {
			// call GetResponse before getting a Stream
			// because parent WebRequest property may change after GetResponse
			Stream input = GetResponseStream();
			XmlDocument doc = new XmlDocument();
			XmlAutoCorrectStream autoCorrectedInput = null;
			XmlTextReader reader;
			if(fAutoCorrect) {
				autoCorrectedInput = new XmlAutoCorrectStream(input);
				reader = new XmlTextReader(autoCorrectedInput);
			} else {
				reader = new XmlTextReader(input);
			}
			XmlValidatingReader validatingReader = new XmlValidatingReader(reader);
			validatingReader.ValidationType = ValidationType.None;
			validatingReader.XmlResolver = null;
			doc.XmlResolver = null;
			try {
					doc.Load(validatingReader);
			} finally {
				validatingReader.Close();
				reader.Close();
				if(autoCorrectedInput != null) autoCorrectedInput.Close();
				input.Close();
			}
			return doc;
		}

		public RssNavigator GetRssNavigator() {
			return new RssNavigator(GetXPathDocument());
		}

		#endregion

		#region RSS Auto-Discovery

		/// <summary>
		/// Looks inside the HTML page and finds out RSS feed links.
		/// </summary>
		public XmlNode RssAutoDiscovery() {
			// Only text/html pages are searched; XML and plain text return null so the caller can
			// treat the response as a feed, and any other type also returns null.
			switch(ContentTypeBase) {
				case "text/xml":
				case "text/plain":
					return null; // Treat it as plain XML document
				case "text/html":
					return RssAutoDiscoveryForHtml();
				default:
					return null; // Cannot process by HTML auto-discovery
			}
		}

		private const string XPathRssLink = "head/link[@rel='alternate' and @type='application/rss+xml']/@href";
		private const string XPathXmlLink = "head/link[@rel='alternate' and @type='text/xml']/@href";
		/// <summary>
		/// Matches an href when nothing follows the first ".xml", ".rss" or ".rdf": "/feed.rss"
		/// matches, "/feed.rss?x=1" does not.
		/// </summary>
		private const string XPathRssExt = "//a/@href[(contains(.,'.xml') and substring-after(.,'.xml') ='') or (contains(.,'.rss') and substring-after(.,'.rss') ='') or  (contains(.,'.rdf') and substring-after(.,'.rdf') ='')]";
		/// <summary>
		/// Lowercases with translate so "/RSS/" and "/rss/" both match.
		/// </summary>
		private const string XPathRssName = "//a/@href[contains(translate(., 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') ,'xml') or contains(translate(., 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'),'rss') or contains(translate(., 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'),'rdf')]";

		/// <summary>
		/// Tries explicit alternate links on any host, then anchors on the page's host, then
		/// anchors on other hosts, then the service; the first step that finds a confirmed feed
		/// wins.
		/// </summary>
		private XmlNode RssAutoDiscoveryForHtml() {
			XmlDocument doc = GetHtmlAsXml();
			XmlElement html = doc.DocumentElement;
			
			// 1. Points to RSS explicitly: link @rel=alternate & @type=application/rss+xml  
			XmlNode feed = RssAutoDiscoveryForHtml(html, XPathRssLink, true, true);
			if(feed != null) return feed;
			feed = RssAutoDiscoveryForHtml(html, XPathXmlLink, true, true);
			if(feed != null) return feed;
			
			// 2.1. Examine URL extension: a @href ~ *.xml, *.rss, *.rdf & rss feed
			feed = RssAutoDiscoveryForHtml(html, true, false);
			if(feed != null) return feed;

			// 2.2. Examine link name: a @href ~ *xml*, *rss*, *rdf*
			feed = RssAutoDiscoveryForHtml(html, false, true);
			if(feed != null) return feed;

			// 3. Try to find feed through URL pattern matching.
			return RssFindUrlsFromServer();
		}

		private XmlNode RssAutoDiscoveryForHtml(XmlElement html, bool fSameHost, bool fExternalHost) {
			XmlNode feed = RssAutoDiscoveryForHtml(html, XPathRssExt, fSameHost, fExternalHost);
			if(feed != null) return feed;
			feed = RssAutoDiscoveryForHtml(html, XPathRssName, fSameHost, fExternalHost);
			if(feed == null) return null;
			return feed;
		}

		/// <summary>
		/// Resolves each matching href against ResponseUri, filters by host, and fetches each
		/// candidate through IsRss; the OPML writer is created only on the first confirmed feed, so
		/// null means none was found. A candidate that throws is skipped.
		/// </summary>
		private XmlNode RssAutoDiscoveryForHtml(XmlElement html, string xpath, bool fSameHost, bool fExternalHost) {
			StringWriter sw = null;
			XmlTextWriter doc = null;
			Uri uriBase = GetResponse().ResponseUri;
			Uri uri;
			foreach(XmlNode attr in html.SelectNodes(xpath)) {
				try {
					uri = new Uri(uriBase, attr.Value, true);
					if(!fSameHost && (uri.Host == uriBase.Host)) continue;
					if(!fExternalHost && (uri.Host != uriBase.Host)) continue;
					if(!IsRss(uri)) continue;
					if(doc == null) {
						sw = new StringWriter();
						doc = new XmlTextWriter(sw);
						doc.WriteStartElement("opml");
						XmlNode uriTitle = html.SelectSingleNode("//title/text()");
						if(uriTitle != null) {
							doc.WriteStartElement("head");
							doc.WriteElementString("title", uriTitle.Value);
							doc.WriteEndElement();
						}
						doc.WriteStartElement("body");
					}
					doc.WriteStartElement("outline");
					// An @href attribute has no ParentNode, so OwnerElement is used to reach the
					// anchor or link element whose text labels the outline.
					XmlNode attrOwner = (attr is XmlAttribute)? ((XmlAttribute)attr).OwnerElement: attr.ParentNode;
					if(attrOwner != null) {
						string text = attrOwner.InnerText;
						if(text != null && text != "") {
							doc.WriteAttributeString("text", text);
						}
					}
					doc.WriteAttributeString("xmlUrl", uri.AbsoluteUri);
					doc.WriteEndElement();
				} catch {
					// Just ignore...
				}
			}
			if(doc == null) return null;
			// These close body and opml; head and each outline are already closed.
			doc.WriteEndElement();
			doc.WriteEndElement();
			XmlDocument feed = new XmlDocument();
			feed.LoadXml(sw.GetStringBuilder().ToString());
			return feed.DocumentElement;
		}
		
		/// <summary>
		/// Tests whether the uri is RSS.
		/// Currently, simple check: it is XML and root element is rss or RDF.
		/// </summary>
		private bool IsRss(Uri uri) {
			// Reads only up to the root element; true when its local name is rss or RDF, and any
			// failure counts as not RSS.
			XmlTextReader reader = null;
			try {
				reader = new XmlTextReader(uri.AbsoluteUri);
				reader.XmlResolver = null;
				reader.MoveToContent();
				if(reader.LocalName == "rss" || reader.LocalName == "RDF") return true;
				return false;
			} catch(Exception) {
				// Catch all (ExternalException, XmlException) and ignore.
				return false;
			} finally {
				if(reader != null) reader.Close();
			}
		}

		/// <summary>
		/// Uses RssSvc to find out the RSS URL.
		/// </summary>
		private XmlNode RssFindUrlsFromServer() {
			// Sends the original request URI, not the response URI after redirects, and returns
			// the service's node unchanged.
			string url = Request.RequestUri.AbsoluteUri;

			// Call RssSvc
			RssSvc.RssSvc rssSvc = new Solveto.RssSvc.RssSvc();
			// Gives the service client the same proxy, credentials and timeout as the current
			// request.
			CopySettingsTo(rssSvc);
			return rssSvc.FindUrls(null, url);
		}

		#endregion

	}
}
