/*
 * Builds the XHTML contents page. EpubTocBuilder fills the document from its base builder with a
 * title, stylesheets, a legal notice and a two-column table of sections. The cover takes the first
 * left-hand cell. GetBreakIndices decides where each new table starts, and Build consumes those
 * indices in ascending order as its row counter reaches them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace IxleRio.Publishing.Mobile {
    internal class EpubTocBuilder : EpubBuilder {
        
        public EpubTocBuilder(ClientInfo clientInfo, IPublisherSettings settings, IDeviceProfileSettings deviceProfile)
            : base(clientInfo, settings, deviceProfile) {
        }

        /// <summary>Builds table of content document.</summary>
        /// <param name="mobileLayoutInfo">Publication mobile layout info.</param>
        public XDocument Build(MobileLayoutInfo mobileLayoutInfo) {
            // The document title and every table caption use the same localized string, taken in
            // the layout's culture.
            InitializeDocument(ResourceManager.GetString("TableOfContents", mobileLayoutInfo.CultureInfo));

			AddStylesheet("css/style.css");

			// The language stylesheet is linked only when the layout reports language-specific
			// CSS.
			if (mobileLayoutInfo.HasCSS(MobileLayoutInfo.CssType.Language))
			{
				AddStylesheet("css/lang.css");
			}

            // The legal notice is added to the body before any table, so it appears above the
            // contents.
            Body.Add(new XAttribute("class", "toc-body"),
                new XElement(this.BuildLegalNotice(mobileLayoutInfo, this.ClientInfo))
                );

            // Sections are split into two columns around midIndex; for 5 sections, midIndex is 2.
            int midIndex = mobileLayoutInfo.Sections.Count / 2;

            var breakIndices = GetBreakIndices(midIndex, DeviceProfile.MaxTocRowsOnPage);

            XElement tab = null;
            bool isFirst = true;

            // Starting at -1 adds one row for the cover, giving midIndex + 1 rows; with 5
            // sections, rows -1, 0 and 1 hold cover, s0 and s1 on the left.
            for (int i = -1; i < midIndex; i++)
            {
                // The first break index is always -1, so a table exists before the first row is
                // added.
                if (breakIndices.Count > 0 && i == breakIndices[0])
                {
                    Body.Add(new XElement(_ns + "div",
                        new XAttribute("class", "toc"),
                        tab = new XElement(_ns + "table",
                            new XElement(_ns + "caption", ResourceManager.GetString("TableOfContents", mobileLayoutInfo.CultureInfo)))));
                    breakIndices.RemoveAt(0);

                    // Only the first table gets the "toc" id.
                    if(isFirst)
                    {
                        tab.Add(new XAttribute("id", "toc"));
                        isFirst = false;
                    }
                }

                XElement row = new XElement(_ns + "tr");

                if (i < 0)
                {
                    // The cover row links to the cover file, with "*" in place of a page name.
                    this.AddSection(row, ResourceManager.GetString("CoverPage", mobileLayoutInfo.CultureInfo).ToUpper(mobileLayoutInfo.CultureInfo), "*", mobileLayoutInfo.CoverFileUrl);
                }
                else
                {
                    MobileSectionInfo section = mobileLayoutInfo.GetSection(i);
                    this.AddSection(row, section.SectionName, section.GetPage(0).PageName, section.GetPage(0).MarkupFileUrl);
                }

                // The right column holds section i + midIndex + 1; with 5 sections, rows -1, 0 and
                // 1 show s2, s3 and s4.
                if (i + midIndex + 1 < mobileLayoutInfo.Sections.Count)
                {
                    MobileSectionInfo section = mobileLayoutInfo.GetSection(i + midIndex + 1);
                    this.AddSection(row, section.SectionName, section.GetPage(0).PageName, section.GetPage(0).MarkupFileUrl);
                }
                else
                {
                    // Empty cells keep every row at four cells when the section count is even;
                    // with 4 sections the last row's right side is blank.
                    this.AddEmptySection(row);
                }

                tab.Add(row);
            }

            return Document;
        }

        /// <summary>
        /// Adds two cells: the section name, cut to the device's maximum length, and a link showing
        /// the page name in brackets.
        /// </summary>
        private void AddSection(XElement rowElement, string sectionName, string referenceName, string referenceUrl) {
            rowElement.Add(new XElement(_ns + "td", 
                              new XAttribute("class", "toc-sect"),
                              TextUtility.CropTextByLength(sectionName, this.DeviceProfile.TocSectionNameMaxLength)),
                          new XElement(_ns + "td", 
                              new XAttribute("class", "toc-num"), 
                              new XElement(_ns + "a", 
                                  new XAttribute("href", referenceUrl), 
                                  String.Format("[ {0} ]", referenceName))));
        }

        private void AddEmptySection(XElement rowElement) {
            rowElement.Add(
                new XElement(_ns + "td"),
                new XElement(_ns + "td"));
        }
        
        private XElement BuildLegalNotice(MobileLayoutInfo mobileLayoutInfo, ClientInfo clientInfo) {
            return new XElement(_ns + "div", 
                new XAttribute("class", "legal-notice"),
                new XElement(_ns + "span", 
                    Publisher.CreateLegalNotice(mobileLayoutInfo, clientInfo, PublicationFormat.ePub)));
        }

        /// <summary>
        /// Break indices start at -1 and step by rowsOnPage. With midIndex 10 and 5 rows per page
        /// they are -1, 4 and 9.
        /// </summary>
        private List<int> GetBreakIndices(int midIndex, int rowsOnPage)
        {
            List<int> breakIndices = new List<int>();
            for (int i = -1; i < midIndex; i += rowsOnPage)
                breakIndices.Add(i);

            if (breakIndices.Count > 1)
            {
                // The remainder is the number of rows in the last table. In the example it is 10 -
                // 9 = 1, so the last break moves to 8 and the final table gets two rows.
                int remainder = midIndex - breakIndices[breakIndices.Count - 1];
                if (remainder < 2)
                    breakIndices[breakIndices.Count - 1] -= (2 - remainder);
            }

            return breakIndices;
        }
    }
}
