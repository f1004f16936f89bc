/*
 * Reads an issue exported from PressReader: one XML file in the export folder holding the issue's
 * layout and the client it is published for. The layout is read into the layout model and handed,
 * with the client and the issue's culture, to LayoutInfoAdapter, which builds the mobile edition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using IxleRio.PressDisplay.Text.Layout;
using RegionInfo = IxleRio.PressDisplay.Text.Layout.RegionInfo;

namespace IxleRio.Publishing.Mobile
{
    internal sealed class PressReaderAdapter : DataAdapter
    {
        /// <summary>
        /// The name of the export's XML file.
        /// </summary>
        public const string IssueFileName = "issue.xml";

        public PressReaderAdapter(Publisher publisher, IDeviceProfileSettings deviceProfile)
            : base(publisher, deviceProfile)
        {
        }

        public void Load(string sourceDirectoryPath, out MobileLayoutInfo mobileLayoutInfo, out ClientInfo clientInfo)
        {
            // A missing or malformed file makes XElement.Load throw, and neither out value is set.
            string issuePath = Path.Combine(sourceDirectoryPath, IssueFileName);
            Log.Debug("Loading issue from " + issuePath);
            XElement issueElement = XElement.Load(issuePath);

            // A missing client element is replaced by an empty one, so the four client values come
            // out null instead of throwing.
            XElement clientElement = issueElement.Element("client") ?? new XElement("client");
            clientInfo = new ClientInfo((string)clientElement.Attribute("firstName"), (string)clientElement.Attribute("lastName"),
                                        (string)clientElement.Attribute("login"), (string)clientElement.Attribute("service"));

            // The client is read first because it is passed in here. A missing language attribute
            // gives new CultureInfo(null), which throws ArgumentNullException.
            mobileLayoutInfo = new LayoutInfoAdapter(Publisher, DeviceProfile).Create(ReadLayout(issueElement), clientInfo,
                                                                                     new CultureInfo((string)issueElement.Attribute("language")));
        }

        private static LayoutInfo ReadLayout(XElement issueElement)
        {
            LayoutInfo layoutInfo = new LayoutInfo();
            layoutInfo.CID = (string)issueElement.Attribute("cid");
            // The date must be in the form "2026-12-18"; a missing attribute or any other form
            // throws.
            layoutInfo.IssueDate = DateTime.ParseExact((string)issueElement.Attribute("date"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            // The version must fit in a byte; "256" throws OverflowException.
            layoutInfo.IssueVersion = byte.Parse((string)issueElement.Attribute("version"), CultureInfo.InvariantCulture);
            layoutInfo.Title = (string)issueElement.Attribute("title");

            // Regions are kept by permanent guid for the continuation pass, and their elements are
            // kept in read order so that pass can find each element's region again.
            Dictionary<Guid, RegionInfo> regions = new Dictionary<Guid, RegionInfo>();
            List<XElement> regionElements = new List<XElement>();
            foreach (XElement pageElement in issueElement.Elements("page"))
            {
                PageInfo pageInfo = new PageInfo();
                // The explicit int and double casts throw ArgumentNullException when the attribute
                // is missing, so number, width and height are required.
                pageInfo.PageNumber = (int)pageElement.Attribute("number");
                pageInfo.PageName = (string)pageElement.Attribute("name");
                pageInfo.SectionName = (string)pageElement.Attribute("section");
                pageInfo.Rect = new LayoutRectangle(0, 0, (double)pageElement.Attribute("width"), (double)pageElement.Attribute("height"));
                ReadRegions(pageElement, pageInfo, regions, regionElements);
                layoutInfo.AddPage(pageInfo);
            }

            // continuations name regions by permanent guid, which may stand on any page
            foreach (XElement regionElement in regionElements)
            {
                // Runs after all pages are read because a continuation may name a region on a
                // later page that did not exist yet in the first pass.
                RegionInfo regionInfo = regions[(Guid)regionElement.Attribute("permanentGuid")];
                // A missing attribute or a guid with no region gives null.
                regionInfo.ContinuedFrom = FindRegion(regions, regionElement.Attribute("continuedFrom"));
                regionInfo.ContinuedOn = FindRegion(regions, regionElement.Attribute("continuedOn"));
            }

            return layoutInfo;
        }

        private static void ReadRegions(XElement parentElement, LayoutItem parent, Dictionary<Guid, RegionInfo> regions, List<XElement> regionElements)
        {
            foreach (XElement element in parentElement.Elements("region"))
            {
                RegionInfo regionInfo = new RegionInfo();
                // Role names match regardless of case, so "story" gives Story; an unknown name
                // throws ArgumentException.
                regionInfo.Role = (RegionRole)Enum.Parse(typeof(RegionRole), (string)element.Attribute("role"), true);
                regionInfo.PermanentGuid = (Guid)element.Attribute("permanentGuid");
                regionInfo.RegionGuid = (Guid)element.Attribute("guid");
                // A missing id becomes 0, as do missing continuation page numbers below.
                regionInfo.RegionId = (long?)element.Attribute("id") ?? 0;
                regionInfo.Rect = new LayoutRectangle((double)element.Attribute("x"), (double)element.Attribute("y"),
                                                      (double)element.Attribute("width"), (double)element.Attribute("height"));
                // An element cast to string gives its text, or null when the element is absent.
                regionInfo.Title = (string)element.Element("title");
                regionInfo.Subtitle = (string)element.Element("subtitle");
                regionInfo.Byline = (string)element.Element("byline");
                regionInfo.Copyright = (string)element.Element("copyright");
                regionInfo.Annotation = (string)element.Element("annotation");
                regionInfo.Text = (string)element.Element("text");
                regionInfo.ContinuedFromPage = (int?)element.Attribute("continuedFromPage") ?? 0;
                regionInfo.ContinuedOnPage = (int?)element.Attribute("continuedOnPage") ?? 0;

                parent.AddChild(regionInfo);
                // When two regions share a permanent guid, the later one replaces the earlier
                // here, so both of their elements are matched to the later region in the
                // continuation pass.
                regions[regionInfo.PermanentGuid] = regionInfo;
                regionElements.Add(element);
                // Nested region elements become children of their region. The recursion is depth
                // first, so a region's element is listed before its children's.
                ReadRegions(element, regionInfo, regions, regionElements);
            }
        }

        private static RegionInfo FindRegion(Dictionary<Guid, RegionInfo> regions, XAttribute guidAttribute)
        {
            RegionInfo regionInfo = null;
            // TryGetValue leaves null when the guid is not found.
            if (guidAttribute != null)
                regions.TryGetValue((Guid)guidAttribute, out regionInfo);
            return regionInfo;
        }
    }
}
