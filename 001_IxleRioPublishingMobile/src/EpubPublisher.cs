/*
 * Writes an ePub package as a ZIP stream: the mimetype marker, the container file, stylesheets,
 * fonts, standard images, the OPF package, the NCX table of contents, cover, TOC and thumbnail
 * pages, and then each page with its images. The OPF manifest, spine and guide and the NCX nav map
 * are built with LINQ to XML from the same MobileLayoutInfo, so entry paths and ids must stay in
 * step between PublishInternal and the Create* builders. ZIP entry names carry an "OEBPS/" prefix,
 * while OPF hrefs are relative to that folder. Progress is reported once before the fixed parts
 * and then once per page.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;

namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// Supports the publication of <see cref="MobileLayoutInfo"/> instances to <see cref="PublicationFormat.ePub"/> files.
    /// </summary>
    public sealed class EpubPublisher : Publisher
    {
        /// <summary>
        /// Initializes a new <see cref="EpubPublisher"/> instance using the publisher settings in the current configuration source.
        /// </summary>
        public EpubPublisher()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="EpubPublisher"/> instance using the specified publisher settings.
        /// </summary>
        /// <param name="settings">
        /// Specifies custom <see cref="IPublisherSettings"/> too be used during publishing.
        /// Specify <c>null</c> to use the publisher settings in the current configuration source.
        /// </param>
        public EpubPublisher(IPublisherSettings settings)
            : base(settings, PublicationFormat.ePub)
        {
        }

        /// <summary>
        /// Entry order matters. "mimetype" goes first and uncompressed, as ePub readers expect.
        /// Fonts and standard images are read from disk under the configured font and image paths,
        /// and a missing file throws out of the whole publish. Page, thumbnail, article-thumbnail
        /// and article-image entries come from image data already held in the layout, so these
        /// paths must match the hrefs CreateManifestElement writes.
        /// </summary>
        internal override void PublishInternal(MobileLayoutInfo mobileLayoutInfo, ClientInfo clientInfo, Stream outputStream, IDeviceProfileSettings deviceProfile)
        {
            //
            // Initialize the ZIP output stream.
            //
            using (var zipStream = new ZipOutputStream(outputStream))
            {
                // Sets SharpZipLib deflate level 8 on a 0–9 scale. It applies to every entry that
                // does not request Stored.
                zipStream.SetLevel(8);

                //
                // Write the low-level publication components.
                //
                this.ReportProgress(ProgressEventType.CreatingOutput, 0, 1);

                // Stored (uncompressed) is forced only here, so the media type string can be read
                // directly at the start of the archive.
                this.CreateZipEntry(zipStream, "mimetype", Encoding.ASCII.GetBytes("application/epub+zip"), CompressionMethod.Stored);
                // The container document names OEBPS/content.opf as the root file, which is the
                // entry written further down.
                this.CreateZipEntry(zipStream, "META-INF/container.xml", this.Serialize(this.CreateContainerDocument()));
                this.CreateZipEntry(zipStream, "OEBPS/css/style.css", this.Serialize(mobileLayoutInfo.GetCSS(MobileLayoutInfo.CssType.Base)));
                this.CreateZipEntry(zipStream, "OEBPS/css/device.css", this.Serialize(mobileLayoutInfo.GetCSS(MobileLayoutInfo.CssType.Device)));

                // The language stylesheet is optional. The same HasCSS check in
                // CreateManifestElement keeps the manifest and the archive in agreement.
                if (mobileLayoutInfo.HasCSS(MobileLayoutInfo.CssType.Language))
                {
                    this.CreateZipEntry(zipStream, "OEBPS/css/lang.css", this.Serialize(mobileLayoutInfo.GetCSS(MobileLayoutInfo.CssType.Language)));
                }

                foreach (var fontName in mobileLayoutInfo.Fonts)
                {
                    // File names from the layout are combined with the configured font folder and
                    // resolved. The same name is reused as the entry name under OEBPS/fonts/.
                    var fontPath = IOUtility.ResolvePath(Path.Combine(this.Settings.FontPath, fontName));

                    this.CreateZipEntry(zipStream, "OEBPS/fonts/" + fontName, File.ReadAllBytes(fontPath));
                }

                foreach (var imageName in mobileLayoutInfo.StandardImages)
                {
                    var imagePath = IOUtility.ResolvePath(Path.Combine(this.Settings.ImagePath, imageName));

                    this.CreateZipEntry(zipStream, "OEBPS/images/" + imageName, File.ReadAllBytes(imagePath));
                }

                //
                // Write the Content document and related later documents (OPF, NCX, HTML).
                //
                this.CreateZipEntry(zipStream, "OEBPS/content.opf", this.Serialize(this.CreateOPFDocument(mobileLayoutInfo, deviceProfile)));
                this.CreateZipEntry(zipStream, "OEBPS/toc.ncx", this.Serialize(this.CreateTOCDocument(mobileLayoutInfo)));

                // Cover, TOC and thumbnail builders each get the client, the settings and the
                // device profile. Their output goes to the URLs the layout gives, and the same
                // URLs appear in the manifest.
                var coverBuilder = new EpubCoverBuilder(clientInfo, this.Settings, deviceProfile);
                this.CreateZipEntry(zipStream, "OEBPS/" + mobileLayoutInfo.CoverFileUrl, this.Serialize(coverBuilder.Build(mobileLayoutInfo)));
                // Unlike page images, the cover image is not null-checked here; the OPF metadata
                // and manifest also dereference it.
                this.CreateZipEntry(zipStream, "OEBPS/" + mobileLayoutInfo.CoverImageInfo.LocalPath, mobileLayoutInfo.CoverImageInfo.Image.Data);

                var tocBuilder = new EpubTocBuilder(clientInfo, this.Settings, deviceProfile);
                this.CreateZipEntry(zipStream, "OEBPS/" + mobileLayoutInfo.TocFileUrl, this.Serialize(tocBuilder.Build(mobileLayoutInfo)));

                var thumbnailsBuilder = new EpubThumbnailBuilder(clientInfo, this.Settings, deviceProfile);
                this.CreateZipEntry(zipStream, "OEBPS/" + mobileLayoutInfo.ThumbnailFileUrl, this.Serialize(thumbnailsBuilder.Build(mobileLayoutInfo)));

                //
                // Write all pages and their components, including their related HTML document.
                //
                var pageBuilder = new EpubPageBuilder(clientInfo, this.Settings, deviceProfile);

                // Progress moves to a scale of PageCount + 1 steps, with the first step taken by
                // the fixed parts. For example, with 10 pages it reports 1/11 here and then
                // PageNumber + 1 out of 11 after each page.
                this.ReportProgress(ProgressEventType.CreatingOutput, 1, mobileLayoutInfo.PageCount + 1);

                foreach (var pageInfo in mobileLayoutInfo.Pages)
                {
                    this.CreateZipEntry(zipStream, "OEBPS/" + pageInfo.MarkupFileUrl, this.Serialize(pageBuilder.Build(pageInfo)));

                    // Page and page-thumbnail images may be absent and are skipped. Article
                    // thumbnails and article images are written without a null check.
                    if (pageInfo.PageImageInfo != null)
                    {
                        this.CreateZipEntry(zipStream, "OEBPS/" + pageInfo.PageImageInfo.LocalPath, pageInfo.PageImageInfo.Image.Data);
                    }

                    if (pageInfo.PageThumbnailImageInfo != null)
                    {
                        this.CreateZipEntry(zipStream, "OEBPS/" + pageInfo.PageThumbnailImageInfo.LocalPath, pageInfo.PageThumbnailImageInfo.Image.Data);
                    }

                    foreach (var articleInfo in pageInfo.Articles)
                    {
                        this.CreateZipEntry(zipStream, "OEBPS/" + articleInfo.ArticleThumbnailInfo.LocalPath, articleInfo.ArticleThumbnailInfo.Image.Data);
                    }

                    foreach (var imageInfo in pageInfo.ArticleImages)
                    {
                        this.CreateZipEntry(zipStream, "OEBPS/" + imageInfo.LocalPath, imageInfo.Image.Data);
                    }

                    this.ReportProgress(ProgressEventType.CreatingOutput, pageInfo.PageNumber + 1, mobileLayoutInfo.PageCount + 1);
                }
            }
        }

        private void CreateZipEntry(ZipOutputStream zipStream, String name, Byte[] content)
        {
            this.CreateZipEntry(zipStream, name, content, null);
        }

        /// <summary>
        /// Entry time is the local time of publishing. Size is set before PutNextEntry so the
        /// header carries the length. A null compression method leaves the entry at the stream's
        /// default.
        /// </summary>
        private void CreateZipEntry(ZipOutputStream zipStream, String name, Byte[] content, CompressionMethod? compressionMethod)
        {
            //
            // Initialize the entry.
            //
            var entry = new ZipEntry(name);
            entry.DateTime = DateTime.Now;
            entry.Size = content.Length;

            if (compressionMethod != null)
            {
                entry.CompressionMethod = compressionMethod.Value;
            }

            zipStream.PutNextEntry(entry);

            //
            // Write the content.
            //
            zipStream.Write(content, 0, content.Length);
        }

        /// <summary>
        /// Declares the XML encoding from settings. Setting xmlns explicitly to the element's own
        /// namespace makes it the default namespace, so elements serialize without a prefix.
        /// </summary>
        private XDocument CreateContainerDocument()
        {
            var xml = new XDocument(
                  new XDeclaration("1.0", this.Settings.EncodingName, null),
                  new XElement(_nsCNT + "container",
                               new XAttribute("version", "1.0"),
                               new XAttribute("xmlns", _nsCNT.NamespaceName),
                               new XElement(_nsCNT + "rootfiles",
                                            new XElement(_nsCNT + "rootfile",
                                                         new XAttribute("full-path", "OEBPS/content.opf"),
                                                         new XAttribute("media-type", "application/oebps-package+xml")))));

            return xml;
        }

        /// <summary>
        /// unique-identifier "issue" refers to the dc:identifier element with id "issue" in the
        /// metadata, so the two strings must match. Metadata, manifest, spine and guide are added
        /// in the order the OPF 2.0 package format lists them.
        /// </summary>
        private XDocument CreateOPFDocument(MobileLayoutInfo mobileLayoutInfo, IDeviceProfileSettings deviceProfile)
        {
            var xml = new XDocument(
                  new XDeclaration("1.0", this.Settings.EncodingName, null),
                  new XElement(_nsOPF + "package",
                               new XAttribute("version", "2.0"),
                               new XAttribute("xmlns", _nsOPF.NamespaceName),
                               new XAttribute("unique-identifier", "issue"),
                               this.CreateMetadataElement(mobileLayoutInfo, deviceProfile),
                               this.CreateManifestElement(mobileLayoutInfo),
                               this.CreateSpineElement(mobileLayoutInfo),
                               this.CreateGuideElement(mobileLayoutInfo)));

            //
            // Finalize.
            //
            return xml;
        }

        /// <summary>
        /// Publication date uses the issue date as yyyy-MM-dd. Creation date is the current local
        /// time with a UTC offset from "zzz". Both use the invariant culture, so digits and
        /// separators do not depend on the server locale. The cover-image meta points at the cover
        /// image's local path; device-profile records which profile was used.
        /// </summary>
        private XElement CreateMetadataElement(MobileLayoutInfo mobileLayoutInfo, IDeviceProfileSettings deviceProfile)
        {
            var creationDate = DateTime.Now;
            var metadataElement = new XElement(_nsOPF + "metadata",
                                               new XAttribute(XNamespace.Xmlns + "dc", _nsDC),
                                               new XAttribute(XNamespace.Xmlns + "opf", _nsOPF),
                                               new XElement(_nsDC + "title", mobileLayoutInfo.Title),
                                               new XElement(_nsDC + "creator", new XAttribute(_nsOPF + "role", "aut"), mobileLayoutInfo.Author),
                                               new XElement(_nsDC + "publisher", this.Settings.OPFSettings.Publisher),
                                               new XElement(_nsDC + "type", this.Settings.OPFSettings.PublicationType),
                                               new XElement(_nsDC + "language", mobileLayoutInfo.Language),
                                               new XElement(_nsDC + "date", new XAttribute(_nsOPF + "event", "publication"), mobileLayoutInfo.IssueInfo.IssueDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                                               new XElement(_nsDC + "date", new XAttribute(_nsOPF + "event", "creation"), creationDate.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture)),
                                               new XElement(_nsDC + "identifier", new XAttribute("id", "issue"), mobileLayoutInfo.UniqueID),
                                               new XElement(_nsOPF + "meta", new XAttribute("name", "cover-image"), new XAttribute("content", mobileLayoutInfo.CoverImageInfo.LocalPath)),
                                               new XElement(_nsOPF + "meta", new XAttribute("name", "device-profile"), new XAttribute("content", deviceProfile.Name)));

            return metadataElement;
        }

        /// <summary>
        /// Ids "ncx", "cover", "toc" and "thumbnails" are fixed here because CreateSpineElement
        /// refers to them by those exact values. Hrefs have no "OEBPS/" prefix because the OPF
        /// itself lives in that folder.
        /// </summary>
        private XElement CreateManifestElement(MobileLayoutInfo mobileLayoutInfo)
        {
            var manifestElement = new XElement(_nsOPF + "manifest",
                                               this.CreateManifestItemElement("ncx", "toc.ncx", "application/x-dtbncx+xml"),
                                               this.CreateManifestItemElement("cover", mobileLayoutInfo.CoverFileUrl, "application/xhtml+xml"),
                                               this.CreateManifestItemElement("cover-image", mobileLayoutInfo.CoverImageInfo.LocalPath, mobileLayoutInfo.CoverImageInfo.Image.MimeType),
                                               this.CreateManifestItemElement("toc", mobileLayoutInfo.TocFileUrl, "application/xhtml+xml"),
                                               this.CreateManifestItemElement("thumbnails", mobileLayoutInfo.ThumbnailFileUrl, "application/xhtml+xml"),
                                               this.CreateManifestItemElement("css-base", "css/style.css", "text/css"),
                                               this.CreateManifestItemElement("css-device", "css/device.css", "text/css"));

            if (mobileLayoutInfo.HasCSS(MobileLayoutInfo.CssType.Language))
            {
                manifestElement.Add(this.CreateManifestItemElement("css-page", "css/lang.css", "text/css"));
            }

            // The counter is pre-incremented and formatted to three digits, so ids start at
            // "font-001". The third font, for example, gets "font-003".
            var itemIndex = 0;

            foreach (String fontName in mobileLayoutInfo.Fonts)
            {
                manifestElement.Add(this.CreateManifestItemElement(String.Format("font-{0:000}", ++itemIndex), "fonts/" + fontName, "application/x-truetype-font"));
            }

            // Resetting the counter makes image ids start again at "img-001". The distinct prefix
            // keeps them from colliding with font ids. Standard images are always declared as PNG.
            itemIndex = 0;

            foreach (String imageName in mobileLayoutInfo.StandardImages)
            {
                manifestElement.Add(this.CreateManifestItemElement(String.Format("img-{0:000}", ++itemIndex), "images/" + imageName, "image/png"));
            }

            // Each page is declared under its PageFileName as id. The spine and NCX use that same
            // id, so page file names must be unique.
            foreach (MobilePageInfo pageInfo in mobileLayoutInfo.Pages)
            {
                manifestElement.Add(this.CreateManifestItemElement(pageInfo.PageFileName, pageInfo.MarkupFileUrl, "application/xhtml+xml"));

                if (pageInfo.PageImageInfo != null)
                {
                    manifestElement.Add(this.CreateManifestItemElement(pageInfo.PageImageInfo.Name, pageInfo.PageImageInfo.LocalPath, pageInfo.PageImageInfo.Image.MimeType));
                }

                if (pageInfo.PageThumbnailImageInfo != null)
                {
                    manifestElement.Add(this.CreateManifestItemElement(pageInfo.PageThumbnailImageInfo.Name, pageInfo.PageThumbnailImageInfo.LocalPath, pageInfo.PageThumbnailImageInfo.Image.MimeType));
                }

                foreach (MobileArticleInfo articleInfo in pageInfo.Articles)
                {
                    var thumbnailInfo = articleInfo.ArticleThumbnailInfo;
                    manifestElement.Add(this.CreateManifestItemElement(thumbnailInfo.Name, thumbnailInfo.LocalPath, thumbnailInfo.Image.MimeType));
                }

                foreach (MobileImageInfo imageInfo in pageInfo.ArticleImages)
                {
                    manifestElement.Add(this.CreateManifestItemElement(imageInfo.Name, imageInfo.LocalPath, imageInfo.Image.MimeType));
                }
            }

            return manifestElement;
        }

        private XElement CreateManifestItemElement(String id, string href, string mediaType)
        {
            var itemElement = new XElement(_nsOPF + "item",
                                           new XAttribute("id", id),
                                           new XAttribute("href", href),
                                           new XAttribute("media-type", mediaType));

            return itemElement;
        }

        /// <summary>
        /// Reading order: cover (non-linear), TOC, then each page in layout order, then thumbnails
        /// (non-linear, so readers skip them in normal paging). toc="ncx" points at the manifest
        /// item for toc.ncx.
        /// </summary>
        private XElement CreateSpineElement(MobileLayoutInfo mobileLayoutInfo)
        {
            var spineElement = new XElement(_nsOPF + "spine", new XAttribute("toc", "ncx"));

            spineElement.Add(this.CreateItemRefElement("cover", false));
            spineElement.Add(this.CreateItemRefElement("toc", true));

            foreach (MobilePageInfo pageInfo in mobileLayoutInfo.Pages)
            {
                spineElement.Add(this.CreateItemRefElement(pageInfo.PageFileName, true));
            }

            spineElement.Add(this.CreateItemRefElement("thumbnails", false));

            return spineElement;
        }

        /// <summary>
        /// Only non-linear items get a linear="no" attribute. Linear is the default when the
        /// attribute is absent.
        /// </summary>
        private XElement CreateItemRefElement(String idref, Boolean isLinear)
        {
            var itemrefElement = new XElement(_nsOPF + "itemref", new XAttribute("idref", idref));

            if (!isLinear)
            {
                itemrefElement.Add(new XAttribute("linear", "no"));
            }

            return itemrefElement;
        }

        /// <summary>
        /// Adds a single cover reference whose title is looked up by resource key in the layout's
        /// culture.
        /// </summary>
        private XElement CreateGuideElement(MobileLayoutInfo mobileLayoutInfo)
        {
            var guideElement = new XElement(_nsOPF + "guide",
                                            new XElement(_nsOPF + "reference", new XAttribute("href", mobileLayoutInfo.CoverFileUrl), new XAttribute("type", "cover"), new XAttribute("title", ResourceManager.GetString("CoverPage", mobileLayoutInfo.CultureInfo))));

            return guideElement;
        }

        /// <summary>
        /// Writes the NCX with its DTD doctype and xml:lang. dtb:uid repeats the OPF unique id.
        /// dtb:depth 3 matches the section → page → article nesting that CreateNavMapElement
        /// builds. Page-count fields are written as 0.
        /// </summary>
        private XDocument CreateTOCDocument(MobileLayoutInfo mobileLayoutInfo)
        {
            var xml = new XDocument(
                  new XDeclaration("1.0", this.Settings.EncodingName, null),
                  new XDocumentType("ncx", "-//NISO//DTD ncx 2005-1//EN", "http://www.daisy.org/z3986/2005/ncx-2005-1.dtd", null),
                  new XElement(_nsNCX + "ncx",
                               new XAttribute("xmlns", _nsNCX.NamespaceName),
                               new XAttribute(XNamespace.Xml + "lang", mobileLayoutInfo.Language),
                               new XAttribute("version", "2005-1"),
                               new XElement(_nsNCX + "head",
                                            this.CreateMetaElement("dtb:uid", mobileLayoutInfo.UniqueID),
                                            this.CreateMetaElement("dtb:depth", 3),
                                            this.CreateMetaElement("dtb:totalPageCount", 0),
                                            this.CreateMetaElement("dtb:maxPageNumber", 0)),
                               new XElement(_nsNCX + "docTitle", new XElement(_nsNCX + "text", mobileLayoutInfo.Title)),
                               new XElement(_nsNCX + "docAuthor", new XElement(_nsNCX + "text", mobileLayoutInfo.Author)),
                               this.CreateNavMapElement(mobileLayoutInfo)));

            //
            // Finalize.
            //
            return xml;
        }

        /// <summary>
        /// playOrder rises by one for every nav point in document order across all levels. For
        /// example: cover 1, first section 2, its first page 3, that page's two articles 4 and 5,
        /// the next page 6. Section nav points reuse their first page's id with an "s-" prefix so
        /// they do not clash with that page's own nav point, and they link to the page's "#top"
        /// anchor.
        /// </summary>
        private XElement CreateNavMapElement(MobileLayoutInfo mobileLayoutInfo)
        {
            var navMapElement = new XElement(_nsNCX + "navMap");
            XElement sectionNavPointElement = null, pageNavPointElement = null;

            var playOrder = 1;

            // The localized cover label is turned to first capitals for the NCX entry. The guide
            // title in CreateGuideElement uses the raw resource string.
            navMapElement.Add(this.CreateNavPointElement("cover", ResourceManager.GetString("CoverPage", mobileLayoutInfo.CultureInfo).ToFirstCapitals(mobileLayoutInfo.CultureInfo), mobileLayoutInfo.CoverFileUrl, playOrder++));

            foreach (MobileSectionInfo sectionInfo in mobileLayoutInfo.Sections)
            {
                var firstPageInfo = sectionInfo.GetPage(0);

                navMapElement.Add(
                    sectionNavPointElement = this.CreateNavPointElement("s-" + firstPageInfo.PageFileName, sectionInfo.SectionName, firstPageInfo.MarkupFileUrl + "#top", playOrder++));

                foreach (MobilePageInfo pageInfo in sectionInfo.Pages)
                {
                    sectionNavPointElement.Add(
                        pageNavPointElement = this.CreateNavPointElement(pageInfo.PageFileName, pageInfo.Title, pageInfo.MarkupFileUrl, playOrder++));

                    foreach (var articleInfo in pageInfo.Articles)
                    {
                        // Article entries link to the page markup at the article's anchor and use
                        // the article ID as the nav point id.
                        pageNavPointElement.Add(
                            this.CreateNavPointElement(articleInfo.ID, articleInfo.Title, pageInfo.MarkupFileUrl + "#" + articleInfo.Anchor, playOrder++));
                    }
                }
            }

            //
            // Finalize.
            //
            return navMapElement;
        }

        /// <summary>
        /// The content element is left out when source is null or empty, so such a nav point has
        /// only a label.
        /// </summary>
        private XElement CreateNavPointElement(String id, String label, String source, Int32 playOrder)
        {
            var labelNameElement = new XElement(_nsNCX + "navLabel", new XElement(_nsNCX + "text", label));
            var navPointElement = new XElement(_nsNCX + "navPoint", new XAttribute("id", id), new XAttribute("playOrder", playOrder), labelNameElement);

            if (!String.IsNullOrEmpty(source))
            {
                navPointElement.Add(new XElement(_nsNCX + "content", new XAttribute("src", source)));
            }

            return navPointElement;
        }

        /// <summary>
        /// Content is an object, so numbers such as the depth 3 become their string form in the
        /// attribute.
        /// </summary>
        private XElement CreateMetaElement(String name, Object content)
        {
            return new XElement(_nsNCX + "meta", new XAttribute("name", name), new XAttribute("content", content));
        }
    }
}
