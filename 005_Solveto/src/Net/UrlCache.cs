using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Solveto.Win32;
using Solveto.Xml;

namespace Solveto.Net {
	/// <summary>
	/// UrlCache の概要の説明です。
	/// </summary>
	public class UrlCache : IDisposable {
		/// <summary>
		/// An instance takes ownership of its loader and disposes it. Open points the same loader
		/// at each linked file in turn.
		/// </summary>
		private WebLoader _loader;
		private string _localPath;

		public UrlCache(WebLoader loader) {
			_loader = loader;
		}
		public UrlCache(Uri uri) : this(new WebLoader(uri)) {
		}
		public UrlCache(string url) : this(new WebLoader(url)) {
		}

		/// <summary>
		/// IDisposable の実装。
		/// </summary>
		public void Dispose() {
			if(_loader != null) {
				_loader.Dispose();
				_loader = null;
			}
		}

		private WebLoader WebLoader {
			get {
				return _loader;
			}
		}
		private Uri OriginalUri {
			get {
				return this.WebLoader.Request.RequestUri;
			}
		}
		private void Open(Uri uri) {
			this.WebLoader.Open(uri);
			_localPath = null;
		}
		private Uri Uri {
			get {
				// This is the URL after any redirects; OriginalUri is the URL that was requested.
				// Both are used as keys in the visited table.
				return this.WebLoader.GetResponse().ResponseUri;
			}
		}
		private string ContentTypeBase {
			get {
				return this.WebLoader.ContentTypeBase;
			}
		}
		private string LocalPath {
			get {
				return _localPath;
			}
		}

		private void Cache(MemoryStream buffer) {
			WebLoader loader = this.WebLoader;
			System.Net.WebResponse response = loader.GetResponse();
			// For HTML the body is read into memory first so it can be parsed afterwards for
			// linked files and then written to the cache file from that copy.
			if(buffer != null) {
				loader.WriteResponseTo(buffer);
			}
			//Extension
			string extension = loader.ContentType.Extension;
			// The cache API expects the extension without its leading dot, so ".html" is passed as
			// "html".
			if(extension != null && extension[0] == '.') {
				extension = extension.Substring(1);
			}

			//ファイルパス取得
			StringBuilder sbFilePath = new StringBuilder(Solveto.IO.IOUtilities.MAX_PATH);
			if(!WinInet.CreateUrlCacheEntry(Uri.AbsoluteUri, 0, extension, sbFilePath, 0)) {
				throw new Win32Exception();
			}
			_localPath = sbFilePath.ToString();

			//ファイルへ保存
			FileStream fout = new FileStream(LocalPath, FileMode.Create);
			try {
				if(buffer != null) {
					buffer.WriteTo(fout);
				} else {
					loader.WriteResponseTo(fout);
				}
			} finally {
				fout.Close();
			}

			//コミット
			System.Net.HttpWebResponse httpResponse = response as System.Net.HttpWebResponse;
			// Commits are serialized across every instance in the process.
			lock(typeof(UrlCache)) {
				if(!WinInet.CommitUrlCacheEntry(
					Uri.AbsoluteUri,
					LocalPath,				//ローカル ファイルを含むファイルの名前
					0,
					httpResponse == null ? 0 : httpResponse.LastModified.ToUniversalTime().ToFileTime(),
					WinInet.CacheEntryType.NORMAL_CACHE_ENTRY,	//既定のキャッシュ エントリ
					response.Headers.ToString(),				//応答ヘッダ
					0,
					null,
					loader.Request.RequestUri.AbsoluteUri	//キャッシュ エントリを取得するときに使用する URL
				)) {
					throw new Win32Exception();
				}
			}
		}
		public void Cache(Hashtable hash) {
			Cache(hash, FileType.Default);
		}
		/// <summary>
		/// Keys in the hash are absolute URLs. A value of 1 marks a URL as cached or in progress,
		/// and an Exception value records a failed fetch. A key present with either value stops it
		/// from being fetched again, which also ends frame recursion cycles.
		/// </summary>
		public void Cache(Hashtable hash, FileType type) {
			if(hash == null) hash = new Hashtable();
			//同じフレームが同時にチェックされないようにチェック
			if(hash != null && IsCached(hash, OriginalUri)) {
				return;
			}
			// The first check runs without the lock as a fast path; the second check and the
			// insert happen under the lock so only one caller claims a URL.
			lock(hash.SyncRoot) {
				//念のため もう一度チェック
				if(hash != null && IsCached(hash, OriginalUri)) {
					return;
				}
				hash[OriginalUri.AbsoluteUri] = 1;
			}

			MemoryStream buffer = null;
			try {
				// Only HTML pages that are asked to follow links are buffered, using 64 KB to start.
				// IsHtml fetches the response, so a failed request is recorded below too.
				buffer = IsHtml && type != FileType.None ? new MemoryStream(64 * 1024) : null;
				//本体のキャッシュ
				Cache(buffer);
			} catch(Exception err) {
				// The error is stored in the table rather than thrown, so when a page fails its
				// siblings still get cached.
				lock(hash.SyncRoot) {
					hash[OriginalUri.AbsoluteUri] = err;
				}
				return;
			}

			lock(hash.SyncRoot) {
				// The redirected URL is marked as well, so another link that points straight to it
				// is skipped.
				hash[Uri.AbsoluteUri] = 1;
			}

			//本体以外で参照されているファイルをキャッシュ
			if(buffer != null) {
				CacheLinkedFilesForHtml(hash, type, buffer.ToArray());
			}
		}

		public static bool IsCached(Hashtable hash, Uri uri) {
			string absoluteUri = uri.AbsoluteUri;
			return hash.Contains(absoluteUri);
		}

		#region 参照するファイルをキャッシュするメソッド
		private void CacheLinkedFilesForHtml(Hashtable hash, FileType type, byte[] buffer) {
			//htmlをXMLオブジェクトでparse
			XmlDocument doc = GetHtmlAsXml(buffer);
			XmlElement root = doc.DocumentElement;
			Uri baseUri = Uri;

			if((type & FileType.StyleSheet) != 0) {
				//StyleSheetのキャッシュ
				Cache(hash, baseUri, root.SelectNodes("//link[translate(@rel, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')='stylesheet']/@href"), FileType.None);
			}
			if((type & FileType.Image) != 0) {
				//Imageのキャッシュ
				Cache(hash, baseUri, root.SelectNodes("//img/@src"), FileType.None);
			}
			if((type & FileType.Script) != 0) {
				//Scriptのキャッシュ
				Cache(hash, baseUri, root.SelectNodes("//script/@src"), FileType.None);
			}
			if((type & FileType.Frame) != 0) {
				//iframeとframeのキャッシュ
				Cache(hash, baseUri, root.SelectNodes("//*[local-name()='frame' or local-name()='iframe']/@src"), type);
			}
		}
		private void Cache(Hashtable hash, Uri baseUri, XmlNodeList nodes, FileType type) {
			String href;
			Uri uri;
			// Open reuses this instance's loader for every link, so after the loop it no longer
			// points at the page.
			foreach(XmlNode node in nodes) {
				href = node.Value;
				try {
					uri = new Uri(baseUri, href, true);
					//キャッシュ
					Open(uri);
					Cache(hash, type);
				} catch(Exception) {
					//続行
				}
			}
		}

		private bool IsHtml {
			get {
				return ContentTypeBase == "text/html";
			}
		}
		private XmlDocument GetHtmlAsXml(byte[] buffer) {
			string html = GetHtml(buffer);
			return HtmlReader.CreateXmlDocumentFromString(html);
		}
		private string GetHtml(byte[] buffer) {
			// The encoding comes from the HTML bytes themselves, with the system ANSI code page as
			// the fallback.
			Encoding htmlEncoding = HtmlReader.GetHtmlEncoding(buffer, Encoding.Default);
			return htmlEncoding.GetString(buffer);
		}
		#endregion

		#region Cookie対応
		/// <summary>
		/// 指定された URL にクッキーを設定します。
		/// </summary>
		/// <param name="url"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public static void SetCookie(string url, string name, string value) {
			if(!WinInet.InternetSetCookie(url, name, value)) {
				throw new Win32Exception();
			}
		}
		/// <summary>
		/// 指定された URL に関連します Cookie ストリングを取得します。
		/// </summary>
		/// <param name="url"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public static string GetCookie(string url, string name) {
			int nameLength = name.Length;
			foreach(string cookie in GetCookies(url)) {
				// The name must be followed directly by '=', so "id" does not match a cookie
				// called "idx=1".
				if(cookie.StartsWith(name) && cookie.Length > nameLength && cookie[nameLength] == '=') {
					return cookie.Substring(nameLength + 1);
				}
			}
			return null;
		}
		private static Regex RegexCookieSplit = new Regex(@"\s*;\s*", RegexOptions.Compiled);

		/// <summary>
		/// 指定された URL に関連します Cookie ストリングを取得します。
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static string[] GetCookies(string url) {
			string cookie = GetCookie(url);
			if(cookie == null) {
				return new string[] {};
			}
			// WinInet returns every cookie for the URL in one string of "name=value" pairs
			// separated by "; ".
			return RegexCookieSplit.Split(cookie);
		}

		/// <summary>
		/// 指定された URL に関連します Cookie ストリングを取得します。
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static string GetCookie(string url) {
			StringBuilder cookie = new StringBuilder(1024);
			int size = cookie.Capacity;
			if(!WinInet.InternetGetCookie(url, null, cookie, ref size)) {
				const int ERROR_INSUFFICIENT_BUFFER = 0x7A;
				const int ERROR_NO_MORE_ITEMS = 259;

				int win32Error = Marshal.GetLastWin32Error();
				switch(win32Error) {
					case ERROR_INSUFFICIENT_BUFFER:
						// On this error size holds the length that is needed, so the buffer is
						// resized and the call made once more.
						cookie.Capacity = size;
						if(!WinInet.InternetGetCookie(url, null, cookie, ref size)) {
							throw new Win32Exception();
						}
						break;
					case ERROR_NO_MORE_ITEMS:
						//Cookieがない
						return null;
					default:
						throw new Win32Exception(win32Error);
				}
			}
			return cookie.ToString();
		}
		#endregion

		#region File filter
		[Flags]
		public enum FileType {
			Image = 1 << 0,
			StyleSheet = 1 << 1,
			Frame = 1 << 2,
			Script = 1 << 3,
			None = 0,
			Default = Image | StyleSheet | Frame | Script,
		}
		#endregion
	}

	/// <summary>
	/// UrlCacheEntries の概要の説明です。
	/// </summary>
	public class UrlCacheEntries : Hashtable {
		public UrlCacheEntries() {
		}

		#region 静的取得メソッド
		/// <summary>
		/// History entries have their source URLs rewritten by this pattern, with an empty
		/// replacement, before being used as keys.
		/// </summary>
		private static RegexUrlEntryToUrl RegexUrlEntryToUrl = new RegexUrlEntryToUrl();

		public static UrlCacheEntries GetCurrentEntries() {
			// Every entry type except cookies and history, so an include mask of zero means any
			// type that is not excluded.
			return GetEntries(0, WinInet.CacheEntryType.COOKIE_CACHE_ENTRY | WinInet.CacheEntryType.URLHISTORY_CACHE_ENTRY);
		}
		public static UrlCacheEntries GetHistoryEntries() {
			return GetEntries(WinInet.CacheEntryType.URLHISTORY_CACHE_ENTRY, 0, RegexUrlEntryToUrl, "");
		}

		private static UrlCacheEntries GetEntries(WinInet.CacheEntryType includeMask, WinInet.CacheEntryType excludeMask) {
			return GetEntries(includeMask, excludeMask, null, null);
		}
		private static UrlCacheEntries GetEntries(WinInet.CacheEntryType includeMask, WinInet.CacheEntryType excludeMask, Regex rexUrl, string replaceUrl) {
			UrlCacheEntries entries = new UrlCacheEntries();
			entries.AddEntries(includeMask, excludeMask, rexUrl, replaceUrl);
			return entries;
		}
		#endregion

		#region 非静的取得メソッド
		private void AddEntries(WinInet.CacheEntryType includeMask, WinInet.CacheEntryType excludeMask) {
			AddEntries(includeMask, excludeMask, null, null);
		}
		private void AddEntries(WinInet.CacheEntryType includeMask, WinInet.CacheEntryType excludeMask, Regex rexUrl, string replaceUrl) {
			int tchar = Marshal.SystemDefaultCharSize;
			uint cachebuffersize = 0;
			WinInet.FindFirstUrlCacheEntry(null, IntPtr.Zero, ref cachebuffersize);
			// The first call only asks for the size of the first entry. Doubling it, and then
			// multiplying by the character size, leaves room for larger entries that follow.
			cachebuffersize *= 2;
			IntPtr cacheinfo = Marshal.AllocHGlobal((int)cachebuffersize * tchar);
			try {
				uint entrysize = cachebuffersize;
				IntPtr entry = WinInet.FindFirstUrlCacheEntry(null, cacheinfo, ref entrysize);
				if(entry == IntPtr.Zero) {
					// An empty cache or history has no first entry: the listing is empty.
					if(Win32Error.GetLastWin32Error() == Win32Error.Code.ERROR_NO_MORE_ITEMS) {
						return;
					}
					throw new Win32Exception();
				}
				try {
					WinInet.INTERNET_CACHE_ENTRY_INFO cacheentry;
					WinInet.CacheEntryType type;
					Win32Error.Code err;
					for(;;) {
						//キャッシュエントリーを取得
						cacheentry = (WinInet.INTERNET_CACHE_ENTRY_INFO)
							Marshal.PtrToStructure(cacheinfo, typeof(WinInet.INTERNET_CACHE_ENTRY_INFO));

						type = cacheentry.CacheEntryType;
						if((type & excludeMask) == 0) {
							if(includeMask == 0 || (type & includeMask) != 0) {
								AddEntry(cacheentry, rexUrl, replaceUrl);
							}
						}

						//返すバッファが小さい場合に大きくする
						entrysize = 0;
						// Asks for the size of the next entry first, so the buffer can grow before
						// it is fetched.
						WinInet.FindNextUrlCacheEntry(entry, IntPtr.Zero, ref entrysize);
						if(entrysize > cachebuffersize) {
							Marshal.FreeHGlobal(cacheinfo);
							cachebuffersize = entrysize * 2;
							cacheinfo = Marshal.AllocHGlobal((int)cachebuffersize * tchar);
						}
						//次を取得
						entrysize = cachebuffersize;
						if(!WinInet.FindNextUrlCacheEntry(entry, cacheinfo, ref entrysize)) {
							err = Win32Error.GetLastWin32Error();
							if(err != Win32Error.Code.ERROR_INSUFFICIENT_BUFFER) {
								// Any error other than a too-small buffer, including reaching the
								// end, ends the listing.
								break;
							}
							Marshal.FreeHGlobal(cacheinfo);
							cachebuffersize = entrysize * 2;
							cacheinfo = Marshal.AllocHGlobal((int)cachebuffersize * tchar);
							entrysize = cachebuffersize;
							if(!WinInet.FindNextUrlCacheEntry(entry, cacheinfo, ref entrysize)) {
								break;
							}
						}
					}
				} finally {
					WinInet.FindCloseUrlCache(entry);
				}
			} finally {
				Marshal.FreeHGlobal(cacheinfo);
			}
		}
		private void AddEntry(WinInet.INTERNET_CACHE_ENTRY_INFO entry, Regex rexUrl, string replaceUrl) {
			string url = entry.lpszSourceUrlName;
			if(rexUrl != null) {
				url = rexUrl.Replace(url, replaceUrl);
			}
			// A later entry with the same URL replaces the earlier one.
			this[url] = entry;
		}
		#endregion
		/// <summary>
		/// cacheします。
		/// </summary>
		/// <param name="url"></param>
		public void Cache(string url) {
			using(UrlCache cache = new UrlCache(url)) {
				cache.Cache(this);
			}
		}
	}
}
