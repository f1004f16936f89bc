/*
 * Holds the layout data for one mobile edition: the five constructor inputs, ordered lists of
 * pages and sections, font and standard-image names, one stylesheet per CSS kind, and a cover
 * image description that is built on first use. Title, IssueDateString and Author are recomputed
 * from Settings.OPFSettings on every read, so they follow any change to those settings. Pages and
 * sections are linked back to this layout when they are added, and every collection is handed out
 * as a read-only view. CoverImage must be set before CoverImageInfo is first read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using IxleRio.Utils;

namespace IxleRio.Publishing.Mobile
{
    internal sealed class MobileLayoutInfo
    {
        public enum CssType
        {
            Base,
            Device,
            Language
        }

        private List<MobileSectionInfo> _sections;
        private List<MobilePageInfo> _pages;
        private List<string> _fonts;
        private List<string> _standardImages;
        private Dictionary<CssType, string> _stylesheets;

        /// <summary>
        /// The getter is private, so the image is read only here, when the cover description is
        /// built.
        /// </summary>
        internal ExternalImage CoverImage { private get; set; }
        /// <summary>
        /// Cache filled by the first read of CoverImageInfo and never rebuilt, so setting
        /// CoverImage after that read has no effect.
        /// </summary>
        private MobileImageInfo _coverImageInfo;

        /// <summary>
        /// Each of the five arguments is checked in turn, and the first null one raises
        /// ArgumentNullException with its parameter name; all collections start empty.
        /// </summary>
        public MobileLayoutInfo(IssueInfo issueInfo, string name, CultureInfo cultureInfo, IPublisherSettings settings, IDeviceProfileSettings deviceProfile)
        {
            if (issueInfo == null)
            {
                throw new ArgumentNullException("issueInfo");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (cultureInfo == null)
            {
                throw new ArgumentNullException("cultureInfo");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            if (deviceProfile == null)
            {
                throw new ArgumentNullException("deviceProfile");
            }

            IssueInfo = issueInfo;
            Name = name;
            CultureInfo = cultureInfo;
            Settings = settings;
            DeviceProfile = deviceProfile;

            _sections = new List<MobileSectionInfo>();
            _pages = new List<MobilePageInfo>();
            _fonts = new List<string>();
            _standardImages = new List<string>();
            _stylesheets = new Dictionary<CssType, string>();
        }


        #region General info

        public IssueInfo IssueInfo { get; private set; }

        /// <summary>
        /// The name of publication, like "The Post"
        /// </summary>
        public string Name { get; private set; }
        
        public CultureInfo CultureInfo { get; private set; }
        
        /// <summary>
        /// The title of publication ready for generating of OPF file, like "The Post 09.07.2013"
        /// </summary>
        public string Title
        {
            // TitleTemplate is a composite format string where {0} takes Name and {1} takes
            // IssueDateString; for example "{0} {1}" with "The Post" and "09.07.2013" gives "The
            // Post 09.07.2013".
            get { return string.Format(Settings.OPFSettings.TitleTemplate, Name, IssueDateString); }
        }
       
        /// <summary>
        /// The version of publication (issue - edition).
        /// </summary>
        public string Issue
        {
            get { return IssueInfo.Issue; }
        }

        /// <summary>
        /// ID which is unique for each of MobileLayoutInfo item.
        /// </summary>
        public string UniqueID
        {
            // Simply returns Issue, so two layouts are told apart only if their issue strings
            // differ.
            get { return Issue; }
        }
       
        public string IssueDateString
        {
            get { return IssueInfo.IssueDate.ToString(Settings.OPFSettings.PublicationDateFormat); }
        }
        
        /// <summary>
        /// The author or team of authors, from OPF settings.
        /// </summary>
        public string Author
        {
            get { return Settings.OPFSettings.Author; }
        }
        
        /// <summary>
        /// The language of publication as two-letter code, according to ISO, like "en".
        /// </summary>
        public string Language
        {
            get { return CultureInfo.TwoLetterISOLanguageName; }
        }

        #endregion

        #region Pages

        public int PageCount
        {
            get { return _pages.Count; }
        }

        public ICollection<MobilePageInfo> Pages
        {
            // The wrapper reflects later AddPage calls, but callers cannot add through it; Add on
            // it throws NotSupportedException.
            get { return _pages.AsReadOnly(); }
        }

        /// <summary>
        /// Nothing stops the same page from being added twice; the order of calls fixes the indexes
        /// used by GetPage.
        /// </summary>
        internal void AddPage(MobilePageInfo mobilePageInfo)
        {
            _pages.Add(mobilePageInfo);
            mobilePageInfo.MobileLayoutInfo = this;
        }


        /// <summary>
        /// Zero-based index in insertion order; an index outside the list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public MobilePageInfo GetPage(int index)
        {
            return _pages[index];
        }

        #endregion

        #region Sections

        public ICollection<MobileSectionInfo> Sections
        {
            get { return _sections.AsReadOnly(); }
        }

        internal void AddSection(MobileSectionInfo mobileSectionInfo)
        {
            _sections.Add(mobileSectionInfo);
            mobileSectionInfo.MobileLayoutInfo = this;
        }

        public MobileSectionInfo GetSection(int index)
        {
            return _sections[index];
        }

        #endregion

        #region Fonts and stylesheets

        public ICollection<string> Fonts
        {
            get { return _fonts.AsReadOnly(); }
            // Clears and refills the existing list instead of replacing it, so wrappers handed out
            // earlier stay current; assigning null leaves the list empty.
            internal set 
            {
                _fonts.Clear();
                if (value != null)
                {
                    _fonts.AddRange(value);
                }
            }
        }

        public ICollection<string> StandardImages 
        {
            get { return _standardImages.AsReadOnly(); }
            internal set 
            {
                _standardImages.Clear();
                if (value != null)
                {
                    _standardImages.AddRange(value);
                }
            }
        }

        /// <summary>
        /// Returns null for a kind that was never set, which is also what a stored null gives back,
        /// so HasCSS is the way to tell those two cases apart.
        /// </summary>
        public string GetCSS(CssType cssType)
        {
            if (_stylesheets.ContainsKey(cssType))
                return _stylesheets[cssType];
            else
                return null;
        }

        internal void SetCSS(CssType cssType, string css)
        {
            // Indexer assignment overwrites an earlier stylesheet of the same kind instead of
            // throwing.
            _stylesheets[cssType] = css;
        }

        public bool HasCSS(CssType cssType)
        {
            return _stylesheets.ContainsKey(cssType);
        }

        public ICollection<string> CSS
        {
            get
            {
                // The dictionary's live value collection; its order is not tied to the enum order,
                // and adding to it throws NotSupportedException.
                return _stylesheets.Values;
            }
        }

        #endregion

        #region Additional files

        #region Cover

        public MobileImageInfo CoverImageInfo
        {
            get 
            { 
                // CoverImage is dereferenced here, so a null image throws NullReferenceException;
                // the file name is "cover." followed by the image extension.
                if (_coverImageInfo == null)
                    _coverImageInfo = new MobileImageInfo(CoverImage, "cover", "cover." + CoverImage.Extension);
                return _coverImageInfo;
            }
        }

        /// <summary>
        /// A fixed relative file name, the same for every layout, as are the thumbnail and TOC
        /// names below.
        /// </summary>
        public string CoverFileUrl
        {
            get { return "cover.xhtml"; }
        }

        #endregion

        #region Thumbnails

        public string ThumbnailFileUrl
        {
            get { return "thumbnails.xhtml"; }
        }

        #endregion

        #region TOC

        public string TocFileUrl
        {
            get { return "toc.xhtml"; }
        }

        #endregion


        #endregion

        public override string ToString()
        {
            return string.Format("{0}, language: {1}, device: {2}, issue: {3}, pages: {4}", Title, Language, DeviceProfile.Name, Issue, PageCount);
        }

        /// <summary>
        /// Set only in the constructor, so both are non-null for the object's whole lifetime.
        /// </summary>
        internal IPublisherSettings Settings { get; private set; }
        internal IDeviceProfileSettings DeviceProfile { get; private set; }
    }
}
