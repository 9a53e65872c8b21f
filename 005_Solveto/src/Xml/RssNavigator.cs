using System;
using System.Xml.XPath;

namespace Solveto.Xml {
	/// <summary>
	/// A feed (RSS or RDF) read by WebLoader.GetRssNavigator.
	/// </summary>
	public class RssNavigator {
		public readonly XPathNavigator Navigator;

		public RssNavigator(XPathDocument document) {
			Navigator = document.CreateNavigator();
		}
	}
}
