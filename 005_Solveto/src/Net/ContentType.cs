/*
 * Parses a MIME content-type string once, in the constructor, into its type, subtype and a table
 * of parameters looked up without regard to case. For example, "text/html; charset=utf-8" gives
 * Type "text", SubType "html" and a charset of "utf-8". The type checks compare ignoring case, the
 * Extension is read from the Windows registry MIME database under the type/subtype, and Encoding
 * resolves the charset parameter by name.
 */
namespace Solveto.Net {
    using System;
    using System.Text;
    using System.Collections.Specialized;
    using Microsoft.Win32;
    using Solveto.Win32;

    public class ContentType {
        public readonly string Text;
        public readonly string TypeAndSubType;
        public readonly string Type;
        public readonly string SubType;

        private readonly HybridDictionary Parameters;

        public ContentType(string text) {
            this.Text = text;

            // The first segment is the type/subtype, and every later segment is one parameter.
            string[] tmp = this.Text.Split(';');
            this.TypeAndSubType = tmp[0].Trim();
            int i = this.TypeAndSubType.IndexOf('/');
            // The slash must come after at least one character. "text" or "/html" keeps the whole
            // string as Type and leaves SubType null.
            if (i > 0) {
                this.Type = this.TypeAndSubType.Substring(0, i);
                this.SubType = this.TypeAndSubType.Substring(i + 1);
            } else
                this.Type = this.TypeAndSubType;

            // The true argument makes parameter names case-insensitive, and a repeated name keeps
            // its last value.
            this.Parameters = new HybridDictionary(tmp.Length - 1, true);
            for (int j = 1; j < tmp.Length; j++) {
                string param = tmp[j].Trim();
                i = param.IndexOf('=');
                if (i > 0) {
                    string name = param.Substring(0, i);
                    // Surrounding quotes are dropped: charset="utf-8" is utf-8.
                    string val = param.Substring(i + 1).Trim().Trim('"');
                    this.Parameters[name] = val;
                } else
                    this.Parameters[param] = "";
            }
        }

        public bool IsType(string type) {
            return string.Compare(this.Type, type, true) == 0;
        }
	    public bool Is(string typeAndSubType) {
            return string.Compare(this.TypeAndSubType, typeAndSubType, true) == 0;
	    }
	    public bool Is(string type, string subtype) {
            // A null SubType compares unequal to any non-null subtype rather than throwing.
            return string.Compare(this.Type, type, true) == 0 &&
                string.Compare(this.SubType, subtype, true) == 0;
	    }
	    public bool IsText {
            get { return this.IsType("text"); }
	    }
        public bool IsPlainText {
            get { return this.Is("text/plain"); }
        }
	    public bool IsHtml {
            get { return this.Is("text/html"); }
	    }
        public bool IsXml {
            get { return this.Is("text/xml"); }
        }
        public bool IsImage {
            get { return this.IsType("image"); }
        }
	    public bool IsAudio {
            get { return this.IsType("audio"); }
	    }
	    public bool IsVideo {
            get { return this.IsType("video"); }
	    }
	    public bool IsApplication {
            get { return this.IsType("application"); }
	    }
	    public bool IsMessage {
            get { return this.IsType("message"); }
	    }
	    public bool IsMultiPart {
            get { return this.IsType("multipart"); }
	    }

	    public string Extension {
            get { return this.GetRegistryValue("Extension"); }
	    }

        private string GetRegistryValue(string name) {
            RegistryKey key = this.OpenRegistryKey();
            // A content type missing from the registry database gives null instead of throwing.
            if (key == null)
                return null;
            try {
                return (string)key.GetValue(name);
            } finally {
                // The key is closed in the finally block, so it is closed even when reading the
                // value fails.
                key.Close();
            }
        }

        private RegistryKey OpenRegistryKey() {
            return Registry.ClassesRoot.OpenSubKey(
                @"MIME\Database\Content Type\" + this.TypeAndSubType
            );
        }

        public string this[string name] {
            // A missing parameter yields null.
            get { return (string)this.Parameters[name]; }
        }
        public string CharSetName {
            get { return this["charset"]; }
        }
        public Encoding Encoding {
            get {
                string charset = this.CharSetName;
                // Encoding.GetEncoding throws ArgumentException for a charset name it does not
                // recognise.
                return charset == null ? null : Encoding.GetEncoding(charset);
            }
        }
    }
}
