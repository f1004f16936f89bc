/*
 * Builds the MOBI HTML text of a publication in memory and stores the resulting bytes in the
 * MobiContext. Build first clears the context's anchors and the local hyperlink table and adds the
 * masthead image. It then writes the cover, and for each page a summary followed by that page's
 * articles. Anchors record stream positions after the writer is flushed. Each hyperlink writes a
 * ten-digit zero filepos placeholder and remembers where those digits sit. After the writer is
 * closed, FinalizeHyperlinks overwrites every placeholder with its target anchor's offset, so that
 * step must run before the bytes are copied out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// HTML builder (mobi authoring language).
    /// </summary>
    internal class MobiBuilder
    {
        /// <summary>
        /// Prefix and namespace URI are the same value; together they declare xmlns:mbp on the root
        /// element and qualify the pagebreak element.
        /// </summary>
        private const string _nsMBP = "mbp";
        private const string _nspMBP = "mbp";
        /// <summary>
        /// Any of the three line-ending forms ends a paragraph; with RemoveEmptyEntries, blank
        /// lines between paragraphs produce no empty paragraphs.
        /// </summary>
        private static readonly string[] _paragraphSplitter = new string[] { "\r\n", "\r", "\n" };
        /// <summary>
        /// Matches one whitespace character, so a run of two spaces yields an empty token and
        /// therefore two non-breaking spaces in WriteText.
        /// </summary>
        private static readonly Regex _whitespaceRegex = new Regex(@"\s", RegexOptions.Compiled);
        /// <summary>
        /// Shared by every Build call and configured once in the static constructor.
        /// </summary>
        private static readonly XmlWriterSettings _writerSettings = new XmlWriterSettings();

        static MobiBuilder()
        {
            // UTF-8 without a byte order mark and without an XML declaration, so the first bytes
            // in the stream are the html start tag and the recorded positions count from that tag.
            _writerSettings.Encoding = new UTF8Encoding(false);
            _writerSettings.OmitXmlDeclaration = true;
            // No indentation keeps the byte layout limited to what the writer calls emit.
            _writerSettings.Indent = false;
        }

        /// <summary>
        /// Maps each hyperlink target to the stream positions of its placeholder digits; one target
        /// can be linked from many places, such as a page summary and a navigation bar.
        /// </summary>
        private Dictionary<string, List<long>> _hrefOffsets = new Dictionary<string, List<long>>();

        /// <summary>
        /// Valid only while Build runs; WriteAnchor, WriteHyperlink and FinalizeHyperlinks all read
        /// or write this same stream.
        /// </summary>
        private MemoryStream _stream;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">MOBI publication settings.</param>
        /// <param name="deviceProfile">MOBI device profile.</param>
        public MobiBuilder(IPublisherSettings settings, IDeviceProfileSettings deviceProfile)
        {
            Log = log4net.LogManager.GetLogger(typeof(MobiBuilder));
            Settings = settings;
            DeviceProfile = deviceProfile;
        }

        private log4net.ILog Log { get; set; }

        protected IPublisherSettings Settings { get; set; }
        
        protected IDeviceProfileSettings DeviceProfile { get; set; }
        
        /// <summary>
        /// The call order matters: anchors and offsets are reset, the masthead is added, the layout
        /// is written, hyperlinks are patched, and the text is copied out.
        /// </summary>
        public void Build(MobiContext mobiContext)
        {
            // Removes anchors from an earlier build so that links cannot resolve to offsets from a
            // previous stream.
            mobiContext.ClearAnchors();
            _hrefOffsets.Clear();

            //First we build a masthead image.
            AddMasthead(mobiContext);
            
            //Then we can build the publication layout.
            using (_stream = new MemoryStream())
            {
                // Disposing the writer flushes any buffered output, so the stream is complete
                // before FinalizeHyperlinks seeks into it.
                using (XmlWriter writer = XmlWriter.Create(_stream, _writerSettings))
                {
                    WriteLayout(mobiContext.MobileLayoutInfo, writer, mobiContext);
                }

                FinalizeHyperlinks(mobiContext);
                // ToArray copies the whole stream regardless of the position left by the patching
                // seeks.
                mobiContext.Text = _stream.ToArray();
            }
        }

        /// <summary>
        /// Adds no image when the font name is empty or either maximum dimension is zero. Otherwise
        /// it picks a font family and has ImageUtility draw the masthead from the layout name.
        /// </summary>
        public void AddMasthead(MobiContext mobiContext)
        {
            if (string.IsNullOrEmpty(DeviceProfile.MastheadFont) || 
                DeviceProfile.MastheadMaxWidth == 0 || 
                DeviceProfile.MastheadMaxHeight == 0)
            {
                return;
            }

            FontFamily mastheadFont = null;
            FontFamily defaultFamily = FontFamily.GenericSerif;
            FontCollection fontCollection = null;

            try
            {
                //check if masthead font is path to ttf file.
                //in this case we should create font family from the file
                if (DeviceProfile.MastheadFont.IndexOf('.') >= 0)
                {
                    string mastheadFontPath = IOUtility.ResolvePath(Path.Combine(Settings.FontPath, DeviceProfile.MastheadFont));
                    if (File.Exists(mastheadFontPath))
                    {
                        PrivateFontCollection collection = new PrivateFontCollection();
                        // The collection is assigned before AddFontFile, so the finally block
                        // disposes it even if loading the file throws.
                        fontCollection = collection;
                        collection.AddFontFile(mastheadFontPath);
                        // Only the first family in the loaded file is used.
                        mastheadFont = collection.Families[0];
                        Log.DebugFormat("'{0}' font family from '{1}' is used for the masthead.", mastheadFont.Name, mastheadFontPath);
                    }
                }

                // Reached when the name has no dot or when the resolved font file does not exist.
                if (mastheadFont == null)
                {
                    //find font by name in system fonts, or use default if masthead font is not found
                    InstalledFontCollection installedFonts = new InstalledFontCollection();
                    fontCollection = installedFonts;
                    foreach (FontFamily family in installedFonts.Families)
                    {
                        // The name comparison ignores case, so "arial" matches an installed family
                        // named "Arial".
                        if (string.Equals(DeviceProfile.MastheadFont, family.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            mastheadFont = family;
                            break;
                        }
                    }

                    if (mastheadFont == null)
                    {
                        mastheadFont = defaultFamily;
                        Log.DebugFormat("'{0}' font family is not found. '{1}' font family is used for masthead by default.", DeviceProfile.MastheadFont, defaultFamily.Name);
                    }
                }

                mobiContext.AddImage(ImageUtility.CreateMasthead(
                    mobiContext.MobileLayoutInfo.Name,
                    mastheadFont,
                    DeviceProfile.MastheadMaxWidth,
                    DeviceProfile.MastheadMaxHeight));
            }
            finally
            {
                // Runs whether or not CreateMasthead succeeds, and releases whichever family and
                // collection were used.
                if (mastheadFont != null)
                {
                    mastheadFont.Dispose();
                }
                if (fontCollection != null)
                {
                    fontCollection.Dispose();
                }
            }
        }

        #region HTML Writing Routines

        /// <summary>
        /// Writes the html root with a title head, then a body that starts with the doc-start
        /// anchor, followed by the cover and, for each page in order, its summary and then its
        /// articles.
        /// </summary>
        private void WriteLayout(MobileLayoutInfo mobileLayoutInfo, XmlWriter writer, MobiContext mobiContext)
        {
            writer.WriteStartElement("html");
            // Declares the mbp prefix on the root so that every page break element shares the
            // declaration.
            writer.WriteAttributeString("xmlns", _nsMBP, null, _nspMBP);
            
            writer.WriteStartElement("head");
            writer.WriteElementString("title", mobileLayoutInfo.Title);
            writer.WriteEndElement();

            writer.WriteStartElement("body");
            WriteAnchor("doc-start", writer, mobiContext);

            WriteCoverPage(mobileLayoutInfo, writer, mobiContext);

            foreach (MobilePageInfo mobilePageInfo in mobileLayoutInfo.Pages)
            {
                WritePageSummary(mobilePageInfo, writer, mobiContext);
                foreach (MobileArticleInfo mobileArticleInfo in mobilePageInfo.Articles)
                {
                    WriteArticle(mobileArticleInfo, writer, mobiContext);
                }
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        
        /// <summary>
        /// The cover is framed by the cover-start and cover-end anchors: a centered cover image, a
        /// page break, ten empty lines, and then the legal notice.
        /// </summary>
        private void WriteCoverPage(MobileLayoutInfo mobileLayoutInfo, XmlWriter writer, MobiContext mobiContext)
        {
            WriteArticleStart("cover-start", writer, mobiContext);

            writer.WriteStartElement("center");
            WriteImage(mobileLayoutInfo.CoverImageInfo, writer, mobiContext);
            writer.WriteEndElement();
            WritePageBreak(writer);

            for (int i = 0; i < 10; i++)
            {
                writer.WriteElementString("br", string.Empty);
            }

            WriteLegalNotice(mobileLayoutInfo, mobiContext.ClientInfo, writer);
            WriteArticleEnd("cover-end", writer, mobiContext);
        }

        /// <summary>
        /// Each article on the page gets a larger-font link to that article's start anchor plus an
        /// abstract cropped to the profile's MaxArticleAbstractWords. A page without articles shows
        /// only its navigation bar and image.
        /// </summary>
        private void WritePageSummary(MobilePageInfo mobilePageInfo, XmlWriter writer, MobiContext mobiContext)
        {
            WriteArticleStart(MobiContext.CreateStartAnchor(mobilePageInfo), writer, mobiContext);
            WritePageNavigationBar(mobilePageInfo, writer, mobiContext);

            writer.WriteStartElement("center");
            writer.WriteElementString("br", string.Empty);
            WriteImage(mobilePageInfo.PageImageInfo, writer, mobiContext);
            writer.WriteEndElement();

            if (mobilePageInfo.Articles.Count > 0)
            {
                // The break separates the page image from the article list and is written only
                // when at least one article follows.
                WritePageBreak(writer);

                foreach (MobileArticleInfo mobileArticleInfo in mobilePageInfo.Articles)
                {
                    writer.WriteStartElement("p");
                    writer.WriteAttributeString("height", "1.5em");
                    writer.WriteAttributeString("align", "left");
                    writer.WriteStartElement("font");
                    writer.WriteAttributeString("size", "+2");
                    WriteHyperlink(MobiContext.CreateStartAnchor(mobileArticleInfo), mobileArticleInfo.Title, writer);
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteStartElement("p");
                    writer.WriteString(TextUtility.CropText(mobileArticleInfo.Text, DeviceProfile.MaxArticleAbstractWords));
                    writer.WriteEndElement();
                }
            }

            WriteArticleEnd(MobiContext.CreateEndAnchor(mobilePageInfo), writer, mobiContext);
        }
        
        /// <summary>
        /// Writes the grey page title, then the previous and next page links, each preceded by " -
        /// ". For a page with both neighbours the output reads: title, divider, "&lt; " plus the
        /// localized ToPage text and the previous page name, divider, then the ToPage text, the
        /// next page name and " &gt;".
        /// </summary>
        private void WritePageNavigationBar(MobilePageInfo mobilePageInfo, XmlWriter writer, MobiContext mobiContext)
        {
            const string divider = " - ";

            writer.WriteStartElement("center");
            writer.WriteStartElement("font");
            writer.WriteAttributeString("color", "#999");
            writer.WriteString(mobilePageInfo.Title);
            writer.WriteEndElement();

            if (mobilePageInfo.PreviousPage != null)
            {
                writer.WriteString(divider);
                WriteHyperlink(
                    MobiContext.CreateStartAnchor(mobilePageInfo.PreviousPage),
                    string.Format("< {0} {1}", ResourceManager.GetString("ToPage", mobilePageInfo.MobileLayoutInfo.CultureInfo), mobilePageInfo.PreviousPage.PageName),
                    writer);
            }

            if (mobilePageInfo.NextPage != null)
            {
                writer.WriteString(divider);
                WriteHyperlink(
                    MobiContext.CreateStartAnchor(mobilePageInfo.NextPage),
                    string.Format("{0} {1} >", ResourceManager.GetString("ToPage", mobilePageInfo.MobileLayoutInfo.CultureInfo), mobilePageInfo.NextPage.PageName),
                    writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Each article sits between its own start and end anchors, behind the short legal header,
        /// so that summary links can jump to it.
        /// </summary>
        private void WriteArticle(MobileArticleInfo mobileArticleInfo, XmlWriter writer, MobiContext mobiContext)
        {
            WriteArticleStart(MobiContext.CreateStartAnchor(mobileArticleInfo), writer, mobiContext);
            WriteLegalHeader(mobiContext.MobileLayoutInfo, mobiContext.ClientInfo, writer);

            WriteArticleHeader(mobileArticleInfo, writer, mobiContext);
            WriteArticleBody(mobileArticleInfo, writer, mobiContext);

            WriteArticleEnd(MobiContext.CreateEndAnchor(mobileArticleInfo), writer, mobiContext);
        }

        private void WriteArticleHeader(MobileArticleInfo mobileArticleInfo, XmlWriter writer, MobiContext mobiContext)
        {
            // The thumbnail is written only together with a non-empty title.
            if (!string.IsNullOrEmpty(mobileArticleInfo.Title))
            {
                writer.WriteStartElement("div");
                writer.WriteAttributeString("align", "left");
                WriteImage(mobileArticleInfo.ArticleThumbnailInfo, writer, mobiContext);
                writer.WriteStartElement("font");
                writer.WriteAttributeString("size", "+6");
                writer.WriteString(" " + mobileArticleInfo.Title);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            if (!string.IsNullOrEmpty(mobileArticleInfo.Subtitle))
            {
                writer.WriteStartElement("div");
                writer.WriteAttributeString("align", "left");
                writer.WriteStartElement("font");
                writer.WriteAttributeString("size", "+2");
                writer.WriteString(mobileArticleInfo.Subtitle);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            writer.WriteStartElement("div");
            writer.WriteAttributeString("align", "left");
            if (!string.IsNullOrEmpty(mobileArticleInfo.Byline))
            {
                writer.WriteElementString("b", mobileArticleInfo.Byline);
            }

            if (!string.IsNullOrEmpty(mobileArticleInfo.Copyright))
            {
                if (!string.IsNullOrEmpty(mobileArticleInfo.Byline))
                {
                    writer.WriteString(" ");

                    if (mobileArticleInfo.Copyright[0] != '|')
                    {
                        writer.WriteString(" | ");
                    }
                }

                writer.WriteElementString("i", mobileArticleInfo.Copyright);
            }

            writer.WriteElementString("br", string.Empty);
            writer.WriteEndElement();

            if (!string.IsNullOrEmpty(mobileArticleInfo.Annotation))
            {
                writer.WriteStartElement("div");
                writer.WriteStartElement("i");
                writer.WriteString(mobileArticleInfo.Annotation);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// An article with continuations writes every body in its chain. Each entry after the first
        /// is preceded by a centered rule, the continuation page's title between bullets, and
        /// another rule.
        /// </summary>
        private void WriteArticleBody(MobileArticleInfo mobileArticleInfo, XmlWriter writer, MobiContext mobiContext)
        {
            if (mobileArticleInfo.HasContinuations)
            {
                List<MobileArticleInfo> continuationChain = mobileArticleInfo.GetContinuationChain();

                for (int i = 0; i < continuationChain.Count; i++)
                {
                    if (i > 0)
                    {
                        writer.WriteStartElement("center");
                        writer.WriteElementString("hr", string.Empty);
                        writer.WriteString(string.Format("\u2022 {0}  \u2022", continuationChain[i].MobilePageInfo.Title));
                        writer.WriteElementString("hr", string.Empty);
                        writer.WriteEndElement();
                    }

                    WriteSingleArticleBody(continuationChain[i], writer, mobiContext);
                }
            }
            else
            {
                WriteSingleArticleBody(mobileArticleInfo, writer, mobiContext);
            }
        }
        
        /// <summary>
        /// Interleaves images with paragraphs. For 5 paragraphs and 3 images: after index 0 (even)
        /// image 1; after 1 nothing; after 2 image 2; at 3 (at least 5 - 2) the remaining image 3;
        /// after 4 nothing. A single paragraph gets all images after it. Empty text writes only the
        /// images.
        /// </summary>
        private void WriteSingleArticleBody(MobileArticleInfo mobileArticleInfo, XmlWriter writer, MobiContext mobiContext)
        {
            if (!string.IsNullOrEmpty(mobileArticleInfo.Text))
            {
                string[] paragraphs = mobileArticleInfo.Text.Split(_paragraphSplitter, StringSplitOptions.RemoveEmptyEntries);
                List<MobileArticleImageInfo> images = null;
                if (mobileArticleInfo.ImageCount > 0)
                {
                    // Works on a copy so that removing published images leaves the article's own
                    // image collection untouched.
                    images = new List<MobileArticleImageInfo>(mobileArticleInfo.Images);
                }

                for (int i = 0; i < paragraphs.Length; i++)
                {
                    string paragraph = paragraphs[i];
                    // Each paragraph is sanitized and written as its own p element.
                    writer.WriteElementString("p", TextUtility.SanitizeText(paragraph));

                    if (images != null && images.Count > 0)
                    {
                        if (i >= paragraphs.Length - 2)
                        {
                            //If text is more or less done and we still have unpublished images, we should publish them all.
                            foreach (MobileArticleImageInfo articleImage in images)
                            {
                                WriteArticleImage(articleImage, writer, mobiContext);
                            }

                            images.Clear();
                        }
                        else if (i % 2 == 0)
                        {
                            //Otherwise we'll publish one unpublished image after every 2nd paragraph.
                            WriteArticleImage(images[0], writer, mobiContext);
                            images.RemoveAt(0);
                        }
                    }
                }
            }
            else if (mobileArticleInfo.ImageCount > 0)
            {
                foreach (MobileArticleImageInfo mobileArticleImageInfo in mobileArticleInfo.Images)
                {
                    WriteArticleImage(mobileArticleImageInfo, writer, mobiContext);
                }
            }
        }

        /// <summary>
        /// Writes a centered block: an optional small grey byline with a line break, the image,
        /// then an optional bold caption paragraph.
        /// </summary>
        private void WriteArticleImage(MobileArticleImageInfo mobileArticleImageInfo, XmlWriter writer, MobiContext mobiContext)
        {
            writer.WriteStartElement("center");

            if (!string.IsNullOrEmpty(mobileArticleImageInfo.Byline))
            {
                writer.WriteStartElement("font");
                writer.WriteAttributeString("size", "-1");
                writer.WriteAttributeString("color", "#999");
                writer.WriteString(mobileArticleImageInfo.Byline);
                writer.WriteElementString("br", string.Empty);
                writer.WriteEndElement();
            }

            WriteImage(mobileArticleImageInfo.ImageInfo, writer, mobiContext);
            
            if (!string.IsNullOrEmpty(mobileArticleImageInfo.Text))
            {
                writer.WriteStartElement("p");
                writer.WriteElementString("b", mobileArticleImageInfo.Text);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// The anchor is recorded before the div opens, so links land on the div's start tag.
        /// </summary>
        private void WriteArticleStart(string anchor, XmlWriter writer, MobiContext mobiContext)
        {
            WriteAnchor(anchor, writer, mobiContext);
            writer.WriteStartElement("div");
        }

        /// <summary>
        /// Writes an empty div and a page break, closes the div opened by WriteArticleStart, and
        /// only then records the end anchor. The content between start and end must therefore leave
        /// its own elements balanced.
        /// </summary>
        private void WriteArticleEnd(string anchor, XmlWriter writer, MobiContext mobiContext)
        {
            writer.WriteElementString("div", string.Empty);
            WritePageBreak(writer);
            writer.WriteEndElement();
            WriteAnchor(anchor, writer, mobiContext);
        }
        
        private void WritePageBreak(XmlWriter writer)
        {
            writer.WriteElementString(_nspMBP, "pagebreak", _nsMBP, string.Empty);
        }

        private void WriteImage(MobileImageInfo mobileImageInfo, XmlWriter writer, MobiContext mobiContext)
        {
            // The context assigns the record index for the image. It is formatted to five digits,
            // so id 7 is written as "00007".
            int id = mobiContext.AddImage(mobileImageInfo.Image);

            writer.WriteStartElement("img");
            writer.WriteAttributeString("recindex", id.ToString("00000"));
            // Width and height are copied from the image's own pixel size.
            writer.WriteAttributeString("width", mobileImageInfo.Image.Width.ToString());
            writer.WriteAttributeString("height", mobileImageInfo.Image.Height.ToString());
            writer.WriteEndElement();
        }

        private void WriteAnchor(string anchor, XmlWriter writer, MobiContext mobiContext)
        {
            // The flush pushes buffered XML into the stream so that Position is the byte offset of
            // the next output; without it the anchor would point too early.
            writer.Flush();
            mobiContext.SetAnchor(anchor, _stream.Position);
        }

        /// <summary>
        /// Plain link text: whitespace is kept as written.
        /// </summary>
        private void WriteHyperlink(string href, string text, XmlWriter writer)
        {
            WriteHyperlink(href, text, writer, false);
        }

        private void WriteHyperlink(string href, string text, XmlWriter writer, bool convertWhitespaceToNBSP)
        {
            writer.WriteStartElement("a");
            // The ten zeros reserve room for the offset that FinalizeHyperlinks writes later.
            writer.WriteAttributeString("filepos", "0000000000");
            writer.Flush();
            if (!_hrefOffsets.ContainsKey(href))
            {
                _hrefOffsets.Add(href, new List<long>());
            }
            
            // After the flush the stream ends with the ten digits and the closing quote of the
            // attribute, so subtracting 11 gives the first digit. If Position is 500, the digits
            // occupy bytes 489 to 498.
            _hrefOffsets[href].Add(_stream.Position - 11);
            WriteText(text, writer, convertWhitespaceToNBSP);

            writer.WriteEndElement();
        }

        /// <summary>
        /// The notice text comes from Publisher for the MOBI format and is framed by two horizontal
        /// rules.
        /// </summary>
        private void WriteLegalNotice(MobileLayoutInfo mobileLayoutInfo, ClientInfo clientInfo, XmlWriter writer)
        {
            writer.WriteElementString("hr", string.Empty);
            writer.WriteElementString(
                "p",
                Publisher.CreateLegalNotice(mobileLayoutInfo, clientInfo, PublicationFormat.MOBI));
            writer.WriteElementString("hr", string.Empty);
        }

        private void WriteLegalHeader(MobileLayoutInfo mobileLayoutInfo, ClientInfo clientInfo, XmlWriter writer)
        {
            writer.WriteStartElement("center");
            writer.WriteString(Publisher.CreateShortLegalHeader(mobileLayoutInfo, clientInfo, PublicationFormat.MOBI));
            writer.WriteEndElement();
        }

        /// <summary>
        /// With conversion on and at least one whitespace character, the tokens are joined with
        /// nbsp entities, so "Page 3" becomes "Page&amp;nbsp;3". Text without whitespace, or with
        /// conversion off, is written unchanged.
        /// </summary>
        private void WriteText(string text, XmlWriter writer, bool convertWhitespaceToNBSP)
        {
            if (convertWhitespaceToNBSP)
            {
                string[] tokens = _whitespaceRegex.Split(text);
                
                if (tokens.Length > 1)
                {
                    writer.WriteString(tokens[0]);
                    for (int i = 1; i < tokens.Length; i++)
                    {
                        writer.WriteEntityRef("nbsp");
                        writer.WriteString(tokens[i]);
                    }
                    
                    return;
                }
            }

            writer.WriteString(text);
        }

        #endregion

        #region Finalization

        /// <summary>
        /// Resolves each target through the context's anchors. A negative offset means the anchor
        /// was not found, and those placeholders stay as zeros.
        /// </summary>
        private void FinalizeHyperlinks(MobiContext mobiContext)
        {
            const int anchorWidth = 10;
            byte[] buffer = new byte[anchorWidth];

            foreach (string href in _hrefOffsets.Keys)
            {
                long offset = mobiContext.GetAnchorOffset(href);

                if (offset >= 0)
                {
                    // The D10 format pads to ten digits, so offset 1234 becomes "0000001234".
                    // ASCII digits are single bytes in UTF-8, so the overwrite matches the
                    // placeholder exactly and no other recorded offset shifts.
                    buffer = Encoding.ASCII.GetBytes(offset.ToString("D" + anchorWidth));

                    foreach (long stubOffset in _hrefOffsets[href])
                    {
                        // Every placeholder recorded for this target receives the same offset.
                        _stream.Seek(stubOffset, SeekOrigin.Begin);
                        _stream.Write(buffer, 0, anchorWidth);
                    }
                }
            }
        }

        #endregion
    }
}
