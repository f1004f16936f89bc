/*
 * Builds the XHTML cover page of an EPUB, starting from a culture-specific template read from
 * resources. It adds a style that removes all page margins, then fills the body with one SVG whose
 * image fills the whole page. The document returned is the one the base builder holds after
 * InitializeDocument, so that call must come before Head and Body are used.
 */
using System.Xml.Linq;

namespace IxleRio.Publishing.Mobile
{
    internal class EpubCoverBuilder : EpubBuilder
    {
        XNamespace _nsSVG = "http://www.w3.org/2000/svg";
        XNamespace _nsXLink = "http://www.w3.org/1999/xlink";

        public EpubCoverBuilder(ClientInfo clientInfo, IPublisherSettings settings, IDeviceProfileSettings deviceProfile)
            : base(clientInfo, settings, deviceProfile)
        {
        }

        /// <summary>
        /// Requires CoverImageInfo and its Image to be set; a null there throws while the SVG is
        /// being built.
        /// </summary>
        public XDocument Build(MobileLayoutInfo mobileLayoutInfo)
        {
            // The template is looked up by the layout's culture, so each language can have its own
            // cover markup.
            var templateFile = ResourceManager.GetString("CoverPage", mobileLayoutInfo.CultureInfo);

            InitializeDocument(templateFile);

            Head.Add(new XElement(_ns + "style",
                new XAttribute("type", "text/css"),
                "body {margin: 0; padding: 0;  border-width: 0;}\r\n@page {margin: 0; padding: 0; border-width: 0;}"
            ));

            MobileImageInfo image = mobileLayoutInfo.CoverImageInfo;

            // The viewBox matches the image's pixel size and preserveAspectRatio is "none", so the
            // image stretches to fill the screen and may lose its aspect ratio. For example, a
            // 600x800 image gets "0 0 600 800". The xlink prefix is declared so that the href
            // attribute is written as xlink:href.
            Body.Add(new XElement(_nsSVG + "svg",
                new XAttribute("version", "1.1"),
                new XAttribute("width", "100%"),
                new XAttribute("height", "100%"),
                new XAttribute("viewBox", string.Format("0 0 {0} {1}", mobileLayoutInfo.CoverImageInfo.Image.Width, mobileLayoutInfo.CoverImageInfo.Image.Height)),
                new XAttribute("preserveAspectRatio", "none"),
                new XAttribute(XNamespace.Xmlns + "xlink", _nsXLink.NamespaceName),
                new XElement(_nsSVG + "image",
                    new XAttribute("width", image.Image.Width),
                    new XAttribute("height", image.Image.Height),
                    new XAttribute(_nsXLink + "href", image.LocalPath)
                    )
                ));

            return Document;
        }
    }
}
