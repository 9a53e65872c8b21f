// Stands in for wininet.dll (connected state, work-offline switch, URL cache, cookies) over the network interfaces, a cache folder and a cookie container.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace Solveto.Win32 {
	/// <summary>
	/// The wininet calls of WebConnection and UrlCache. Failures return false (or IntPtr.Zero) with
	/// the Win32 code readable through Marshal.GetLastWin32Error, as the real imports do. The cache
	/// is a folder with an index.xml; cookies live for the process.
	/// </summary>
	public class WinInet {
		[Flags]
		public enum ConnectedState { Lan = 0x02, Offline = 0x20, Configured = 0x40 }
		public enum AutoDial { ForceOnline = 1 }
		[Flags]
		public enum InternetState { Connected = 0x01, Disconnected = 0x02, DisconnectedByUser = 0x10 }
		public enum InternetOption { ConnectedState = 50 }
		public enum ISO { None = 0, ForceDisconnected = 1 }
		[Flags]
		public enum CacheEntryType { NORMAL_CACHE_ENTRY = 0x01, COOKIE_CACHE_ENTRY = 0x100000, URLHISTORY_CACHE_ENTRY = 0x200000 }

		[StructLayout(LayoutKind.Sequential)]
		public struct INTERNET_CONNECTED_INFO {
			public InternetState dwConnectedState;
			public ISO dwFlags;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct INTERNET_CACHE_ENTRY_INFO {
			public int dwStructSize;
			public string lpszSourceUrlName;
			public string lpszLocalFileName;
			public CacheEntryType CacheEntryType;
			public int dwUseCount;
			public int dwHitRate;
			public int dwSizeLow;
			public int dwSizeHigh;
			public long LastModifiedTime;
			public long ExpireTime;
			public long LastAccessTime;
			public long LastSyncTime;
			public string lpHeaderInfo;
			public int dwHeaderInfoSize;
			public string lpszFileExtension;
			public int dwExemptDelta;
		}

		private const int ERROR_FILE_NOT_FOUND = 2, ERROR_INSUFFICIENT_BUFFER = 122, ERROR_NO_MORE_ITEMS = 259;

		// errno is the last Win32 error Mono reports after a SetLastError import: memcpy writes the code into it.
		[DllImport("libc", EntryPoint = "__errno_location")]
		private static extern IntPtr ErrnoLocation();
		[DllImport("libc", EntryPoint = "memcpy", SetLastError = true)]
		private static extern IntPtr CopyToErrno(IntPtr errno, ref int code, UIntPtr size);

		private static bool Fail(int code) {
			CopyToErrno(ErrnoLocation(), ref code, (UIntPtr)4);
			return false;
		}

		#region Connection
		private static bool _offline = false;

		public static bool InternetGetConnectedState(out ConnectedState flags, int reserved) {
			bool configured = false, up = false;
			foreach(NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces()) {
				if(nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
				configured = true;
				up |= nic.OperationalStatus == OperationalStatus.Up;
			}
			flags = (up ? ConnectedState.Lan : 0) | (configured ? ConnectedState.Configured : 0) | (_offline ? ConnectedState.Offline : 0);
			return up;
		}

		/// <summary>There is no dial-up here: a connection is there or not.</summary>
		public static bool InternetAutodial(AutoDial flags, IntPtr hwnd) {
			return true;
		}

		public static bool InternetAutodialHangup(int reserved) {
			return true;
		}

		/// <summary>
		/// hInternet, option and the incoming size are ignored, and the answer is always the
		/// process-wide offline switch, whereas wininet checks the option and the buffer size.
		/// </summary>
		public static bool InternetQueryOption(IntPtr hInternet, InternetOption option, out InternetState state, ref uint size) {
			state = _offline ? InternetState.DisconnectedByUser : InternetState.Connected;
			size = 4;
			return true;
		}

		/// <summary>
		/// Only the DisconnectedByUser bit of dwConnectedState counts here; dwFlags, option and
		/// size are ignored.
		/// </summary>
		public static bool InternetSetOption(IntPtr hInternet, InternetOption option, ref INTERNET_CONNECTED_INFO info, uint size) {
			_offline = (info.dwConnectedState & InternetState.DisconnectedByUser) != 0;
			return true;
		}
		#endregion

		#region URL cache
		private static readonly string CacheFolder = Path.Combine(Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Solveto"), "INetCache");
		private static string IndexPath { get { return Path.Combine(CacheFolder, "index.xml"); } }

		private static XmlDocument LoadIndex() {
			XmlDocument index = new XmlDocument();
			if(File.Exists(IndexPath)) index.Load(IndexPath);
			else index.AppendChild(index.CreateElement("cache"));
			return index;
		}

		/// <summary>
		/// url, expectedSize and reserved are ignored and no file is created; the name is random
		/// and only the extension comes from the arguments.
		/// </summary>
		public static bool CreateUrlCacheEntry(string url, int expectedSize, string extension, StringBuilder path, int reserved) {
			Directory.CreateDirectory(CacheFolder);
			string name = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
			path.Length = 0;
			path.Append(Path.Combine(CacheFolder, extension == null || extension.Length == 0 ? name : name + "." + extension));
			return true;
		}

		public static bool CommitUrlCacheEntry(string url, string localFile, long expireTime, long lastModifiedTime, CacheEntryType type,
			string headers, int headersSize, string extension, string originalUrl) {
			if(!File.Exists(localFile)) return Fail(ERROR_FILE_NOT_FOUND);
			lock(typeof(WinInet)) {
				XmlDocument index = LoadIndex();
				XmlElement entry = null;
				foreach(XmlElement e in index.DocumentElement.ChildNodes) {
					if(e.GetAttribute("url") == url) entry = e;
				}
				if(entry == null) entry = (XmlElement)index.DocumentElement.AppendChild(index.CreateElement("entry"));
				else if(entry.GetAttribute("file") != localFile) File.Delete(entry.GetAttribute("file"));
				entry.SetAttribute("url", url);
				entry.SetAttribute("file", localFile);
				entry.SetAttribute("type", ((int)type).ToString());
				entry.SetAttribute("modified", lastModifiedTime.ToString());
				entry.SetAttribute("expire", expireTime.ToString());
				entry.SetAttribute("ext", extension);
				entry.SetAttribute("original", originalUrl);
				entry.InnerText = headers;
				index.Save(IndexPath);
			}
			return true;
		}

		/// <summary>An enumeration handle: the index entries as they were at FindFirstUrlCacheEntry.</summary>
		private class Enumeration {
			public XmlNodeList Entries;
			public int Next;
		}

		/// <summary>
		/// pattern is ignored and every index entry is listed, whereas wininet selects entries by
		/// the pattern's container prefix.
		/// </summary>
		public static IntPtr FindFirstUrlCacheEntry(string pattern, IntPtr entryInfo, ref uint size) {
			Enumeration e = new Enumeration();
			lock(typeof(WinInet)) {
				e.Entries = LoadIndex().DocumentElement.SelectNodes("entry");
			}
			if(!WriteEntry(e, entryInfo, ref size)) return IntPtr.Zero;
			return GCHandle.ToIntPtr(GCHandle.Alloc(e));
		}

		public static bool FindNextUrlCacheEntry(IntPtr handle, IntPtr entryInfo, ref uint size) {
			return WriteEntry((Enumeration)GCHandle.FromIntPtr(handle).Target, entryInfo, ref size);
		}

		public static bool FindCloseUrlCache(IntPtr handle) {
			GCHandle.FromIntPtr(handle).Free();
			return true;
		}

		/// <summary>
		/// Writes the next entry as wininet does: the structure, then its strings, which its
		/// pointers point at, in the caller's buffer.
		/// </summary>
		private static bool WriteEntry(Enumeration e, IntPtr buffer, ref uint size) {
			if(e.Next >= e.Entries.Count) {
				size = 0;
				return Fail(ERROR_NO_MORE_ITEMS);
			}
			XmlElement entry = (XmlElement)e.Entries[e.Next];
			Type t = typeof(INTERNET_CACHE_ENTRY_INFO);
			string[] fields = { "lpszSourceUrlName", "lpszLocalFileName", "lpHeaderInfo", "lpszFileExtension" };
			string[] values = { entry.GetAttribute("url"), entry.GetAttribute("file"), entry.InnerText, entry.GetAttribute("ext") };
			Encoding encoding = Marshal.SystemDefaultCharSize == 2 ? Encoding.Unicode : Encoding.UTF8;
			int head = Marshal.SizeOf(t), need = head;
			byte[][] strings = new byte[values.Length][];
			for(int i = 0; i < values.Length; i++) {
				strings[i] = encoding.GetBytes(values[i] + "\0");
				need += strings[i].Length;
			}
			if(buffer == IntPtr.Zero || size < need) {
				size = (uint)need;
				return Fail(ERROR_INSUFFICIENT_BUFFER);
			}
			// Use count, hit rate, access, sync and exempt times and dwSizeHigh stay zero here,
			// where wininet fills them in; dwSizeLow also stays zero when the file is missing.
			for(int i = 0; i < head; i++) Marshal.WriteByte(buffer, i, 0);
			Marshal.WriteInt32(buffer, (int)Marshal.OffsetOf(t, "dwStructSize"), head);
			Marshal.WriteInt32(buffer, (int)Marshal.OffsetOf(t, "CacheEntryType"), int.Parse(entry.GetAttribute("type")));
			Marshal.WriteInt64(buffer, (int)Marshal.OffsetOf(t, "LastModifiedTime"), long.Parse(entry.GetAttribute("modified")));
			Marshal.WriteInt64(buffer, (int)Marshal.OffsetOf(t, "ExpireTime"), long.Parse(entry.GetAttribute("expire")));
			Marshal.WriteInt32(buffer, (int)Marshal.OffsetOf(t, "dwHeaderInfoSize"), entry.InnerText.Length);
			FileInfo file = new FileInfo(entry.GetAttribute("file"));
			if(file.Exists) Marshal.WriteInt32(buffer, (int)Marshal.OffsetOf(t, "dwSizeLow"), (int)file.Length);
			int offset = head;
			for(int i = 0; i < values.Length; i++) {
				IntPtr p = new IntPtr(buffer.ToInt64() + offset);
				Marshal.Copy(strings[i], 0, p, strings[i].Length);
				Marshal.WriteIntPtr(buffer, (int)Marshal.OffsetOf(t, fields[i]), p);
				offset += strings[i].Length;
			}
			size = (uint)need;
			e.Next++;
			return true;
		}
		#endregion

		#region Cookies
		private static readonly CookieContainer Cookies = new CookieContainer();

		/// <summary>name null: data is a whole Set-Cookie value ("name=value; path=/...").</summary>
		public static bool InternetSetCookie(string url, string name, string data) {
			Cookies.SetCookies(new Uri(url), name == null ? data : name + "=" + data);
			return true;
		}

		/// <summary>All cookies of the URL as "a=1; b=2" (wininet ignores name).</summary>
		public static bool InternetGetCookie(string url, string name, StringBuilder data, ref int size) {
			string cookies = Cookies.GetCookieHeader(new Uri(url));
			if(cookies.Length == 0) {
				size = 0;
				return Fail(ERROR_NO_MORE_ITEMS);
			}
			if(data == null || size < cookies.Length + 1) {
				size = cookies.Length + 1;
				return Fail(ERROR_INSUFFICIENT_BUFFER);
			}
			data.Length = 0;
			data.Append(cookies);
			size = cookies.Length;
			return true;
		}
		#endregion
	}
}
