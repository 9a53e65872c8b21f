using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using HtmlAgilityPack;

namespace Solveto.Xml {
	/// <summary>
	/// Reads HTML (through HtmlAgilityPack) as XML: lower-case element and attribute names, no
	/// namespace, root element html.
	/// </summary>
	public class HtmlReader {
		/// <summary>
		/// The charset the page declares in a meta element, or null when it declares none.
		/// </summary>
		public static Encoding GetHtmlEncoding(byte[] html) {
			// Latin-1 maps each byte to one char, so the ASCII markup reads the same in any charset.
			return new HtmlDocument().DetectEncodingHtml(Encoding.GetEncoding(28591).GetString(html));
		}

		public static Encoding GetHtmlEncoding(byte[] html, Encoding fallback) {
			Encoding encoding = GetHtmlEncoding(html);
			return encoding != null ? encoding : fallback;
		}

		public static XmlDocument CreateXmlDocumentFromString(string html) {
			HtmlDocument source = new HtmlDocument();
			source.LoadHtml(html);
			XmlDocument doc = new XmlDocument();
			HtmlNode root = source.DocumentNode.SelectSingleNode("html");
			XmlElement xroot = doc.CreateElement("html");
			doc.AppendChild(xroot);
			AppendChildren(doc, xroot, root != null ? root : source.DocumentNode);
			return doc;
		}

		public static XPathNavigator CreateNavigatorFromString(string html) {
			return CreateXmlDocumentFromString(html).CreateNavigator();
		}

		private static void AppendChildren(XmlDocument doc, XmlNode parent, HtmlNode node) {
			foreach(HtmlNode child in node.ChildNodes) {
				switch(child.NodeType) {
					case HtmlNodeType.Element:
						XmlElement e = doc.CreateElement(XmlConvert.EncodeLocalName(child.Name.ToLowerInvariant()));
						foreach(HtmlAttribute a in child.Attributes) {
							// An XHTML namespace declaration would put the elements out of reach of plain XPath.
							if(a.Name.StartsWith("xmlns")) continue;
							e.SetAttribute(XmlConvert.EncodeLocalName(a.Name.ToLowerInvariant()), a.DeEntitizeValue);
						}
						parent.AppendChild(e);
						AppendChildren(doc, e, child);
						break;
					case HtmlNodeType.Text:
						string text = child.ParentNode.Name == "script" || child.ParentNode.Name == "style" ? child.InnerText : HtmlEntity.DeEntitize(child.InnerText);
						parent.AppendChild(doc.CreateTextNode(StripInvalidChars(text)));
						break;
				}
			}
		}

		private static string StripInvalidChars(string text) {
			StringBuilder sb = new StringBuilder(text.Length);
			foreach(char c in text) {
				if(c >= 0x20 || c == '\t' || c == '\n' || c == '\r') sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
