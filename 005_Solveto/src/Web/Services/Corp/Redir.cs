/*
 * Builds service and redirect addresses from application settings with built-in defaults, and
 * opens a URL in the desktop's handler. GetConfig is the single lookup, and RedirUrl and Reg both
 * append a path to WebServerUrl when their own setting is missing.
 */
using System;
using System.Configuration;
using System.Globalization;
using Microsoft.Win32;
using System.Web;
using System.Web.Caching;
using System.Text;
using System.Diagnostics;

namespace Solveto.Web.Services.Corp
{
	public class Redir
	{
		private static string RedirUrl
		{
			get
			{
				String redirUrl = GetConfig( @"Solveto.Redir.Url", null );

				// デフォルト値
				if ( redirUrl == null ) redirUrl = Redir.WebServerUrl + @"Redir.aspx";

				return redirUrl;
			}
		}

		/// <summary>
		/// リダイレクト用の URI を取得します。
		/// </summary>
		public static Uri GetRedirUri( string productName, string key, string query )
		{
			// Example: product 'P', key 'k', query 'a=1' and UI culture ja-JP give
			// RedirUrl?p=P/k&a=1&lang=ja-JP; a null key leaves just p=P, and an empty query adds
			// nothing.
			StringBuilder sb = new StringBuilder( RedirUrl );

			sb.Append( @"?p=" );
			if ( productName != null )
			{
				sb.Append( productName );
				if ( key != null )
				{
					sb.Append( @"/" );
					sb.Append( key );
				}
			}
			else
			{
				sb.Append( key );
			}

			// クエリ文字列
			if ( query != null && query.Length > 0 )
			{
				sb.Append( @"&" );
				sb.Append( query );
			}

			// 言語
			sb.Append( @"&lang=" );
			sb.Append( CultureInfo.CurrentUICulture.Name );

			Uri uri = new Uri( sb.ToString() );
			return uri;
		}

		public static void GoToWeb( string url )
		{
			try
			{
				// Starts the URL with the desktop's default handler (xdg-open: Mono's shell execute
				// opens none); any failure is ignored.
				Process.Start( "xdg-open", "\"" + url + "\"" );
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Solveto の Web サーバの URL を取得します。
		/// </summary>
		public static string WebServerUrl
		{
			get { return GetConfig( @"Solveto.Url", @"http://www.vendor.example/" ); }
		}

		public static string GetConfig( string name, string defaultValue )
		{
			try
			{
				string value = ConfigurationSettings.AppSettings[name];
				// An empty setting counts as missing, and any exception while reading the settings
				// also yields defaultValue.
				if ( value != null && value.Length > 0 ) return value;
			}
			catch ( Exception )
			{
			}
			return defaultValue;
		}
	}
}
