// Stands in for the vendor's SOAP services: the licence server (Regist/RegSvc.asmx, always refuses; keeps error reports) and the RSS feed finder (Rss/RssSvc.asmx).
using System;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using HtmlAgilityPack;

namespace Services {
	/// <summary>
	/// SOAP 1.1 document/literal endpoints on http://127.0.0.1:PORT/, the paths the clients'
	/// default URLs use. Any other operation gets a SOAP fault.
	/// </summary>
	public class Server : IDisposable {
		private readonly HttpListener listener = new HttpListener();

		public Server(int port) {
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public void Dispose() {
			listener.Close();
		}

		public static void Main(string[] args) {
			using(new Server(int.Parse(args[0]))) {
				Console.WriteLine("Regist/RegSvc.asmx and Rss/RssSvc.asmx on http://127.0.0.1:{0}/", args[0]);
				Thread.Sleep(Timeout.Infinite);
			}
		}

		private void Listen() {
			while(true) {
				HttpListenerContext context;
				try {
					context = listener.GetContext();
				} catch(Exception) {
					return;		// closed
				}
				ThreadPool.QueueUserWorkItem(Handle, context);
			}
		}

		private static void Handle(object state) {
			HttpListenerContext context = (HttpListenerContext)state;
			try {
				if(context.Request.HttpMethod != "POST") {
					Send(context.Response, 404, null);
					return;
				}
				XmlDocument request = new XmlDocument();
				request.Load(context.Request.InputStream);
				XmlElement call = (XmlElement)request.SelectSingleNode("/*[local-name()='Envelope']/*[local-name()='Body']/*");
				string path = context.Request.Url.AbsolutePath;
				if(path.EndsWith("/RegSvc.asmx") && call.LocalName.StartsWith("ValidateUser")) {
					Send(context.Response, 200, Refuse(call));
				} else if(path.EndsWith("/RegSvc.asmx") && call.LocalName == "AppMessageXml2") {
					Send(context.Response, 200, KeepReport(call));
				} else if(path.EndsWith("/RssSvc.asmx") && call.LocalName == "FindUrls") {
					Send(context.Response, 200, FindUrls(call));
				} else {
					throw new NotSupportedException(call.LocalName + " is not offered at " + path + " (no vendor service here)");
				}
			} catch(Exception e) {
				Send(context.Response, 500, "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + Escape(e.Message) + "</faultstring><detail /></soap:Fault>");
			}
		}

		private static void Send(HttpListenerResponse response, int status, string body) {
			response.StatusCode = status;
			if(body != null) {
				byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
					+ body + "</soap:Body></soap:Envelope>");
				response.ContentType = "text/xml; charset=utf-8";
				response.ContentLength64 = bytes.Length;
				response.OutputStream.Write(bytes, 0, bytes.Length);
			}
			response.Close();
		}

		private static string Escape(string s) {
			return SecurityElement.Escape(s);
		}

		/// <summary>
		/// No key can be confirmed here: every ValidateUser* answers NoMatch with no id (never Registered).
		/// </summary>
		private static string Refuse(XmlElement call) {
			string name = call.LocalName;
			return "<" + name + "Response xmlns=\"" + call.NamespaceURI + "\"><" + name + "Result><State>NoMatch</State>"
				+ "<StateDetail>The key cannot be confirmed: no licence server is available.</StateDetail>"
				+ "<Now>" + XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Unspecified) + "</Now><id>0</id>"
				+ "</" + name + "Result></" + name + "Response>";
		}

		/// <summary>
		/// Keeps an error report (the node argument) as a file in the temp folder's
		/// DocMakerReports folder and answers with no user message.
		/// </summary>
		private static string KeepReport(XmlElement call) {
			string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DocMakerReports");
			System.IO.Directory.CreateDirectory(folder);
			System.IO.File.WriteAllText(System.IO.Path.Combine(folder, DateTime.UtcNow.Ticks + ".xml"), call.InnerXml);
			return "<AppMessageXml2Response xmlns=\"" + call.NamespaceURI + "\" />";
		}

		/// <summary>
		/// Fetches the page at url and lists the feeds its &lt;link rel="alternate"&gt; elements
		/// name as an OPML document (head/title, body/outline/@xmlUrl), the one node of the result;
		/// no result when it names none. The name argument (a site name) is not used.
		/// </summary>
		private static string FindUrls(XmlElement call) {
			Uri page = new Uri(call.SelectSingleNode("*[local-name()='url']").InnerText);
			HtmlDocument html = new HtmlDocument();
			using(WebClient client = new WebClient()) {
				client.Encoding = Encoding.UTF8;
				html.LoadHtml(client.DownloadString(page));
			}
			StringBuilder outlines = new StringBuilder();
			HtmlNodeCollection links = html.DocumentNode.SelectNodes("//link[@href and translate(@rel,'ALTERNATE','alternate')='alternate']");
			for(int i = 0; links != null && i < links.Count; i++) {
				HtmlNode link = links[i];
				string type = link.GetAttributeValue("type", "").ToLowerInvariant();
				if(type != "application/rss+xml" && type != "application/atom+xml") continue;
				outlines.Append("<outline text=\"" + Escape(HtmlEntity.DeEntitize(link.GetAttributeValue("title", ""))) + "\" xmlUrl=\""
					+ Escape(new Uri(page, HtmlEntity.DeEntitize(link.GetAttributeValue("href", ""))).AbsoluteUri) + "\" />");
			}
			HtmlNode title = html.DocumentNode.SelectSingleNode("//title");
			string result = outlines.Length == 0 ? "" : "<FindUrlsResult><opml xmlns=\"\"><head><title>" + Escape(title == null ? "" : HtmlEntity.DeEntitize(title.InnerText))
				+ "</title></head><body>" + outlines + "</body></opml></FindUrlsResult>";
			return "<FindUrlsResponse xmlns=\"" + call.NamespaceURI + "\">" + result + "</FindUrlsResponse>";
		}
	}
}
