/*
 * Exercises the networking helpers against a local HTTP server. Each test that needs one creates a
 * Site on a free loopback port and registers page bodies by path. It then points a WebLoader,
 * UrlCache or WebConnection at the Site's Url and checks the result. The Site's background thread
 * answers requests from the shared Pages table, so pages are added before anything fetches them.
 * The cookie, link-building and licence tests run without a Site: they use a bare free port, a
 * separate AppDomain that reads this assembly's config file, or a locally hosted service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using Solveto.Net;
using Solveto.RegSvc;
using Solveto.Web.Services.Corp;
using Solveto.Win32;
using Xunit;

namespace DocMaker.Tests.Solveto
{
	/// <summary>A web site on a free loopback port: path -> (content type, body).</summary>
	sealed class Site : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		public readonly Dictionary<string, KeyValuePair<string, byte[]>> Pages = new Dictionary<string, KeyValuePair<string, byte[]>>();
		/// <summary>
		/// Field initializers run before the constructor, so this Url is already set when the
		/// constructor adds it as the listener prefix.
		/// </summary>
		public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";

		/// <summary>
		/// Binding to port 0 makes the OS pick an unused port; the socket is stopped at once and
		/// only the number is kept.
		/// </summary>
		public static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public Site()
		{
			listener.Prefixes.Add(Url);
			listener.Start();
			// The thread is a background thread, so it cannot keep the test process alive. It ends
			// when Dispose closes the listener.
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public byte[] Add(string path, string type, string body, Encoding encoding = null)
		{
			// With no encoding given, the body is written as UTF-8 without a byte order mark. The
			// bytes are returned so a test can compare them with what was stored elsewhere.
			byte[] bytes = (encoding ?? new UTF8Encoding(false)).GetBytes(body);
			// Keys get a leading slash to match Request.Url.AbsolutePath, so Add("", ...) serves
			// "/" and Add("s.css", ...) serves "/s.css".
			Pages["/" + path] = new KeyValuePair<string, byte[]>(type, bytes);
			return bytes;
		}

		void Serve()
		{
			for (;;)
			{
				HttpListenerContext c;
				// Closing the listener in Dispose makes GetContext throw, and that is the only way
				// out of this loop.
				try { c = listener.GetContext(); } catch (Exception) { return; }
				KeyValuePair<string, byte[]> page;
				// A known path gets its stored content type and bytes; any other path gets a 404
				// with an empty body.
				if (Pages.TryGetValue(c.Request.Url.AbsolutePath, out page))
				{
					c.Response.ContentType = page.Key;
					c.Response.OutputStream.Write(page.Value, 0, page.Value.Length);
				}
				else c.Response.StatusCode = 404;
				// Closing the response sends it and ends the request, so the client stops waiting.
				c.Response.Close();
			}
		}

		public void Dispose() { listener.Close(); }
	}

	public class NetTests
	{
		[Fact]
		public void WebLoaderReadsHtmlInItsDeclaredEncodingAsXml()
		{
			using (Site site = new Site())
			{
				// The bytes are Shift_JIS and only the META tag says so; the header type has no
				// charset. The title comes back intact only if the loader takes the encoding from
				// the markup.
				site.Add("", "text/html", "<HTML><HEAD><META http-equiv=\"Content-Type\" content=\"text/html; charset=Shift_JIS\">"
					+ "<TITLE>日本語</TITLE></HEAD><BODY><P>a &amp; b<A HREF=\"x.html\">x</A></BODY></HTML>", Encoding.GetEncoding("shift_jis"));
				using (WebLoader loader = new WebLoader(site.Url))
				{
					Assert.Contains("<TITLE>日本語</TITLE>", loader.GetResponseString());
					// Element names come back lower-case, the unclosed P is closed, and the entity
					// is decoded. The paragraph text is therefore "a & b" plus the link text "x".
					XmlDocument doc = loader.GetHtmlAsXml();
					Assert.Equal("日本語", doc.SelectSingleNode("/html/head/title").InnerText);
					Assert.Equal("a & bx", doc.SelectSingleNode("//p").InnerText);
					Assert.Equal("x.html", doc.SelectSingleNode("//a/@href").Value);
				}
			}
		}

		[Fact]
		public void WebLoaderParsesXmlAndRepairsBrokenXml()
		{
			using (Site site = new Site())
			{
				string latin1 = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><r>café</r>";
				// The charset appears quoted in the header and also in the XML declaration. The
				// bytes are single-byte Latin-1, so "é" survives only if one of them is honoured.
				site.Add("a.xml", "text/xml; charset=\"iso-8859-1\"", latin1, Encoding.GetEncoding(28591));
				site.Add("b.xml", "text/xml", "\n<r a='1'>Tom & Jerry&nbsp;&amp;&#x41;\u0001</r>");
				using (WebLoader loader = new WebLoader(site.Url + "a.xml"))
				{
					Assert.Equal(latin1, loader.GetResponseString());
					Assert.Equal("café", loader.GetXmlDocument().DocumentElement.InnerText);
					// Open points the same loader at another URL; the next reads use that
					// response.
					loader.Open(site.Url + "b.xml");
					Assert.Equal("Tom & Jerry\u00A0&A", loader.GetXmlDocument().DocumentElement.InnerText);
				}
			}
		}

		[Fact]
		public void ContentTypeReadsQuotedAndBareParameters()
		{
			// Quotes around a value are stripped before the charset lookup, so Shift_JIS maps to
			// code page 932. A parameter with no "=" is stored with an empty value rather than
			// left out.
			ContentType type = new ContentType("text/html; charset=\"Shift_JIS\"; x-flag");
			Assert.Equal(932, type.Encoding.CodePage);
			Assert.Equal("", type["x-flag"]);
		}

		[Fact]
		public void RssAutoDiscoveryFindsTheLinkedFeed()
		{
			using (Site site = new Site())
			{
				site.Add("", "text/html", "<html><head><title>Blog</title><link rel=\"alternate\" type=\"application/rss+xml\" href=\"feed.rss\"></head><body></body></html>");
				site.Add("feed.rss", "application/rss+xml", "<rss version=\"2.0\"><channel><title>t</title></channel></rss>");
				using (WebLoader loader = new WebLoader(site.Url))
				{
					XmlNode opml = loader.RssAutoDiscovery();
					Assert.Equal("Blog", opml.SelectSingleNode("head/title").InnerText);
					// The relative href "feed.rss" is resolved against the page URL, and the
					// page's title becomes the OPML head title.
					Assert.Equal(site.Url + "feed.rss", opml.SelectSingleNode("body/outline/@xmlUrl").Value);
					// The next URL's own content type, not the page's.
					loader.Open(site.Url + "feed.rss");
					Assert.Equal("application/rss+xml", loader.ContentTypeBase);
					// The feed is not an HTML page with alternate links, so discovery finds
					// nothing and returns null.
					Assert.Null(loader.RssAutoDiscovery());
				}
			}
		}

		[Fact]
		public void UrlCacheStoresPageWithLinkedFiles()
		{
			using (Site site = new Site())
			{
				Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
				// Each expected value is the exact byte array served, keyed by the path under
				// site.Url; the empty key is the root page.
				files[""] = site.Add("", "text/html", "<html><head><link rel=\"StyleSheet\" href=\"s.css\"></head><body><img src=\"i.png\"></body></html>");
				files["s.css"] = site.Add("s.css", "text/css", "body { color: red }");
				files["i.png"] = site.Add("i.png", "image/png", "\u0089PNG");
				// Cache records each URL it handles in this table. Following the stylesheet link
				// and the image source from the page, it should end up with all three paths.
				Hashtable done = new Hashtable();
				using (UrlCache cache = new UrlCache(site.Url))
					cache.Cache(done);
				// The snapshot is taken after caching. Each entry is found by its full URL, and
				// its local file must hold the served bytes unchanged.
				UrlCacheEntries entries = UrlCacheEntries.GetCurrentEntries();
				foreach (string path in files.Keys)
				{
					Assert.True(UrlCache.IsCached(done, new Uri(site.Url + path)));
					WinInet.INTERNET_CACHE_ENTRY_INFO entry = (WinInet.INTERNET_CACHE_ENTRY_INFO)entries[site.Url + path];
					Assert.Equal(files[path], File.ReadAllBytes(entry.lpszLocalFileName));
				}
				// Without a table of visited URLs.
				using (UrlCache cache = new UrlCache(site.Url + "s.css"))
					cache.Cache(null);
			}
		}

		[Fact]
		public void CookiesSetAreReadBack()
		{
			// No server is started; a fresh port gives a URL with no earlier cookies, which is why
			// the first read is null.
			string url = "http://127.0.0.1:" + Site.FreePort() + "/";
			Assert.Null(UrlCache.GetCookie(url));
			UrlCache.SetCookie(url, "sid", "42");
			// A null name passes the whole string, attributes included, as the cookie data.
			// GetCookies then lists only name=value pairs, in the order they were set.
			UrlCache.SetCookie(url, null, "lang=ja; path=/");
			Assert.Equal("42", UrlCache.GetCookie(url, "sid"));
			Assert.Equal(new[] { "sid=42", "lang=ja" }, UrlCache.GetCookies(url));
		}

		[Fact]
		public void WebConnectionReportsServersAndTogglesOffline()
		{
			using (Site site = new Site())
			using (new WebConnection(null))
			{
				site.Add("", "text/plain", "ok");
				WebConnection.Ping(null, site.Url, false);
				// With the last argument true, the 404 for the missing path does not throw; with
				// false, the same request raises WebException.
				WebConnection.Ping(null, site.Url + "missing", true);
				Assert.Throws<WebException>(() => WebConnection.Ping(null, site.Url + "missing", false));
				try
				{
					// IsGlobalOffline is process-wide, so the finally always switches it back off,
					// even when the assertion fails.
					WebConnection.IsGlobalOffline = true;
					Assert.True(WebConnection.IsGlobalOffline);
				}
				finally
				{
					WebConnection.IsGlobalOffline = false;
				}
				Assert.False(WebConnection.IsGlobalOffline);
			}
		}

		/// <summary>
		/// This runs inside the settings domain; the link crosses back only as a string, through
		/// the domain's data slot.
		/// </summary>
		static void GetRedirUri()
		{
			AppDomain.CurrentDomain.SetData("uri", Redir.GetRedirUri("DocMaker", "KEY", "appver=1.0").AbsoluteUri);
		}

		[Fact]
		public void RedirBuildsTheLinkFromTheSettings()
		{
			// The settings of a program are its .config: read in a domain set up with this assembly's.
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = Path.GetDirectoryName(typeof(NetTests).Assembly.Location);
			setup.ConfigurationFile = typeof(NetTests).Assembly.Location + ".config";
			AppDomain domain = AppDomain.CreateDomain("settings", null, setup);
			try
			{
				domain.DoCallBack(GetRedirUri);
				// The expected link joins the product name and key with a slash. It keeps the
				// extra query text as given and ends with the current UI culture name.
				Assert.Equal("http://127.0.0.1:47831/Redir.aspx?p=DocMaker/KEY&appver=1.0&lang=" + CultureInfo.CurrentUICulture.Name, domain.GetData("uri"));
			}
			finally
			{
				// Unloading in finally frees the domain and its loaded config even when the call
				// or the assertion fails.
				AppDomain.Unload(domain);
			}
		}

		[Fact]
		public void LicenceServiceRefusesEveryKey()
		{
			int port = Site.FreePort();
			// The service is hosted on a free port, and the proxy's Url is pointed at its endpoint
			// there.
			using (new global::Services.Server(port))
			using (Reg reg = new Reg())
			{
				reg.Url = "http://127.0.0.1:" + port + "/Regist/RegSvc.asmx";
				OrderState state = reg.ValidateUser3(1041, Mode.Register, "DocMaker", "user@example.com", "KEY", 0, "00-11-22-33-44-55", "6.1", "11.0", "1.0", "1");
				// A refused key yields NotMatch, a zero id and a non-empty detail text.
				Assert.Equal(StateValues.NotMatch, state.State);
				Assert.Equal(0, state.id);
				Assert.NotEmpty(state.StateDetail);
			}
		}
	}
}
