/*
 * Builds one XHTML 1.1 document. InitializeDocument creates the declaration, doctype and html root
 * with a titled head and an empty body, and keeps references to both. AddStylesheet and
 * AppendElement then extend those elements. Call InitializeDocument first, because Head is null
 * until then.
 */
using System.Xml.Linq;

namespace IxleRio.Publishing.Mobile
{
	internal abstract class XhtmlBuilder
	{
		protected XDocument Document { get; set; }

		protected XElement Head { get; set; }

		protected XElement Body { get; set; }

		protected IPublisherSettings Settings { get; set; }

		protected IDeviceProfileSettings DeviceProfile { get; set; }

		protected XhtmlBuilder(IPublisherSettings settings, IDeviceProfileSettings deviceProfile)
		{
			Settings = settings;
			DeviceProfile = deviceProfile;
		}

		protected void InitializeDocument(string title)
		{
			// Head and Body are assigned inside the construction expression, so the properties
			// refer to the very elements placed in the tree. The declared encoding comes from
			// Settings.EncodingName.
			Document =
				new XDocument(new XDeclaration("1.0", Settings.EncodingName, null),
				              new XDocumentType("html", "-//W3C//DTD XHTML 1.1//EN", "http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd", null),
				              new XElement(_ns + "html",
				                           new XAttribute("xmlns", _ns.NamespaceName),
				                           new XAttribute(XNamespace.Xmlns + "ops", _nsOPS.NamespaceName),
				                           Head = new XElement(_ns + "head",
				                                               new XElement(_ns + "title", title)),
				                           Body = new XElement(_ns + "body")));
		}

		protected void AddStylesheet(string url)
		{
			Head.Add(new XElement(_ns + "link", new XAttribute("type", "text/css"), new XAttribute("rel", "stylesheet"), new XAttribute("href", url)));
		}

		protected void AppendElement(XElement parentElement, string elementName, string className, string text)
		{
			// Null or empty text adds nothing, so optional values leave no empty element behind.
			if (string.IsNullOrEmpty(text))
				return;

			parentElement.Add(new XElement(_ns + elementName,
			                               new XAttribute("class", className), text));
		}

		protected static readonly XNamespace _ns = "http://www.w3.org/1999/xhtml";
		protected static readonly XNamespace _nsOPS = "http://www.idpf.org/2007/ops";
	}
}
