/*
 * Looks up strings in the assembly's "DocMaker.DocMaker" resources through one ResourceManager,
 * created on first use and shared by both static helpers.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;

namespace DocMaker
{
    /// <summary>
    /// リソース参照用。
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// リソースから文字列を取得します。
        /// </summary>
        public static string GetString(string name)
        {
            // ResourceManager.GetString returns null when no entry has this name.
            return ResourceManager.GetString(name);
        }

        /// <summary>
        /// リソースからフォーマット文字列を取得し、指定された値を適用して返します。
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            // The key selects a format string; a missing key hands null to String.Format, which
            // throws.
            return String.Format(ResourceManager.GetString(format), args);
        }

        /// <summary>
        /// このアプリケーションのリソースを含む ResourceManager を取得します。
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if( _rm == null ) {
                    _rm = new ResourceManager("DocMaker.DocMaker", typeof(Resources).Assembly);
                }
                return _rm;
            }
        }

        private static ResourceManager _rm;
    }
}
