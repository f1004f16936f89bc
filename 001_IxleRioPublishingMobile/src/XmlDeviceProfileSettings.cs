/*
 * Presents one XML element as a device profile. Almost every property reads and writes a named
 * value on that element through the XmlSettings helpers, so setters change the element in place.
 * Some values fall back to DefaultSettings or to zero when absent; supported formats are parsed
 * once from a comma-separated list and then cached.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace IxleRio.Publishing.Mobile
{
    internal class XmlDeviceProfileSettings : XmlSettings, IDeviceProfileSettings
    {
        /// <summary>
        /// The shared element that every getter and setter works on; it is held by reference, not
        /// copied.
        /// </summary>
        private XElement _element;
        /// <summary>
        /// Filled on first read of SupportedFormats and never refreshed afterwards.
        /// </summary>
        private List<PublicationFormat> _supportedFormats;

        internal XmlDeviceProfileSettings(XElement element)
        {
            _element = element;
        }

        public string Name
        {
            get { return GetString(_element, "name"); }
            set { SetValue(_element, "name", value); }
        }

        public string DisplayName
        {
            get { return GetString(_element, "displayName"); }
            set { SetValue(_element, "displayName", value); }
        }

        /// <summary>
        /// Parses a value such as "mobi,Epub" without regard to case into a list of enum values. A
        /// missing or empty value gives an empty list, and a name that is not in the enum makes
        /// Enum.Parse throw. Later edits to the XML are not seen once the list has been cached.
        /// </summary>
        public IList<PublicationFormat> SupportedFormats
        {
            get
            {
                if (_supportedFormats == null)
                {
                    _supportedFormats = new List<PublicationFormat>();

                    string formats = GetString(_element, "supportedFormats");

                    if (!string.IsNullOrEmpty(formats))
                    {
                        foreach (string s in formats.Split(','))
                        {
                            _supportedFormats.Add((PublicationFormat)System.Enum.Parse(typeof(PublicationFormat), s, true));
                        }
                    }
                }
                return _supportedFormats;
            }
        }

        public string CSSName
        {
            // Falls back to an empty string rather than having no value.
            get { return GetString(_element, "css", ""); }
            set { SetValue(_element, "css", value); }
        }

        public ColorCapability ColorCapability
        {
            get { return GetEnum<ColorCapability>(_element, "colorCapability"); }
            set { SetValue(_element, "colorCapability", value); }
        }

        public bool HighlightedHyperlinks
        {
            get { return GetBoolean(_element, "highlightedHyperlinks", false); }
            set { SetValue(_element, "highlightedHyperlinks", value); }
        }

        public int CoverImageHeight
        {
            get { return GetInt32(_element, "coverImageHeight"); }
            set { SetValue(_element, "coverImageHeight", value); }
        }

        public int PageImageHeight
        {
            get { return GetInt32(_element, "pageImageHeight"); }
            set { SetValue(_element, "pageImageHeight", value); }
        }

        public int EmptyPageImageHeight
        {
            // The empty-page and section-start heights default to 0 when absent, unlike the cover
            // and page heights above.
            get { return GetInt32(_element, "emptyPageImageHeight", 0); }
            set { SetValue(_element, "emptyPageImageHeight", value); }
        }

        public int SectionStartPageImageHeight { 
            get { return GetInt32(_element, "sectionStartPageImageHeight", 0); }
            set { SetValue(_element, "sectionStartPageImageHeight", value); }           
        }

        public int ArticleImagePreferredWidth
        {
            get { return GetInt32(_element, "articleImagePreferredWidth"); }
            set { SetValue(_element, "articleImagePreferredWidth", value); }
        }
        
        public int ArticleImageMaxHeight
        {
            get { return GetInt32(_element, "articleImageMaxHeight"); }
            set { SetValue(_element, "articleImageMaxHeight", value); }
        }

        public int PageThumbnailWidth
        {
            // This property and the three below fall back to DefaultSettings, giving 110, 30, 30
            // and 8.
            get { return GetInt32(_element, "pageThumbnailWidth", DefaultSettings.PageThumbnailWidth); }
            set { SetValue(_element, "pageThumbnailWidth", value); }
        }

        public int MaxArticleAbstractWords
        {
            get { return GetInt32(_element, "maxArticleAbstractWords", DefaultSettings.MaxArticleAbstractWords); }
            set { SetValue(_element, "maxArticleAbstractWords", value); }
        }

        public int TocSectionNameMaxLength
        {
            get { return GetInt32(_element, "tocSectionNameMaxLength", DefaultSettings.TocSectionNameMaxLength); }
            set { SetValue(_element, "tocSectionNameMaxLength", value); }
        }

        public int MaxTocRowsOnPage
        {
            get { return GetInt32(_element, "maxTocRowsOnPage", DefaultSettings.MaxTocRowsOnPage); }
            set { SetValue(_element, "maxTocRowsOnPage", value); }
        }

        public string MastheadFont
        {
            get { return GetString(_element, "mastheadFont"); }
            set { SetValue(_element, "mastheadFont", value); }
        }

        public int MastheadMaxWidth
        {
            // The masthead limits default to 0 when absent.
            get { return GetInt32(_element, "mastheadMaxWidth", 0); }
            set { SetValue(_element, "mastheadMaxWidth", value); }
        }

        public int MastheadMaxHeight
        {
            get { return GetInt32(_element, "mastheadMaxHeight", 0); }
            set { SetValue(_element, "mastheadMaxHeight", value); }
        }

        /// <summary>
        /// The property name differs from the stored key: it reads and writes "subFolder".
        /// </summary>
        public string StoragePath
        {
            get { return GetString(_element, "subFolder"); }
            set  { SetValue(_element, "subFolder", value); }
        }
    }
}
