/*
 * Produces an XDocument listing every section heading followed by one thumbnail block per page.
 * Build starts the base document with a localized title and links stylesheets, then appends to
 * Body in section and page order, calling BuildPageThumbnail for each page.
 */
using System.Xml.Linq;

namespace IxleRio.Publishing.Mobile
{
	internal class EpubThumbnailBuilder : EpubBuilder
	{
		public EpubThumbnailBuilder(ClientInfo clientInfo, IPublisherSettings settings, IDeviceProfileSettings deviceProfile)
			: base(clientInfo, settings, deviceProfile)
		{
		}

		public XDocument Build(MobileLayoutInfo mobileLayoutInfo)
		{
			InitializeDocument(ResourceManager.GetString("AllThumbnails", mobileLayoutInfo.CultureInfo));

			AddStylesheet("css/style.css");
			AddStylesheet("css/device.css");
			// style.css and device.css are always linked; lang.css only when the layout reports
			// Language CSS.
			if (mobileLayoutInfo.HasCSS(MobileLayoutInfo.CssType.Language))
			{
				AddStylesheet("css/lang.css");
			}

			Body.Add(new XAttribute("class", "thumb-body"));
			
			foreach (MobileSectionInfo section in mobileLayoutInfo.Sections)
			{
				Body.Add(new XElement(_ns + "div", new XAttribute("class", "thumb-section-header"), new XElement(_ns + "span", section.SectionName)));

				foreach (MobilePageInfo page in section.Pages)
				{
					Body.Add(BuildPageThumbnail(page));
				}
			}
			return Document;
		}

		private XElement BuildPageThumbnail(MobilePageInfo mobilePageInfo)
		{
			string displayPageName = mobilePageInfo.PageDisplayName;
			// When the device highlights links, four non-breaking spaces on each side widen the
			// link, so "A1" gets eight padding characters that whitespace collapsing won't remove.
			if (DeviceProfile.HighlightedHyperlinks)
			{
				displayPageName = "\u00A0\u00A0\u00A0\u00A0" + displayPageName + "\u00A0\u00A0\u00A0\u00A0";
			}

			return new XElement(_ns + "div",
				new XAttribute("class", "thumb"),
				new XElement(_ns + "img",
					new XAttribute("src", mobilePageInfo.PageThumbnailImageInfo.LocalPath),
					new XAttribute("alt", mobilePageInfo.Title)),
				new XElement(_ns + "a",
					new XAttribute("href", mobilePageInfo.MarkupFileUrl),
					new XText(displayPageName)));
		}
	}
}
