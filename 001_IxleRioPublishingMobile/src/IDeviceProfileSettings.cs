using System;
using System.Collections.Generic;

namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// Color capability of a device.
    /// </summary>
    public enum ColorCapability
    {
        Unknown = 0,
        Greyscale = 1,
        Color = 2
    }
    
    /// <summary>
    /// Device profile settings.
    /// </summary>
    public interface IDeviceProfileSettings
    {
        /// <summary>
        /// Profile name (could be any, not only device name).
        /// </summary>
        [SettingsManager.Serializable("profile name")]
        string Name { get; set; }

        /// <summary>
        /// Device display name.
        /// </summary>
        [SettingsManager.Serializable("profile display name")]
        string DisplayName { get; set; }

        /// <summary>
        /// Supported formats.
        /// </summary>
        [SettingsManager.Serializable("supported formats")]
        IList<PublicationFormat> SupportedFormats { get; }

        /// <summary>
        /// Name of the CSS file to use.
        /// </summary>
        [SettingsManager.Serializable("CSS name")]
        string CSSName { get; set; }
        
        /// <summary>
        /// Color capability of a device.
        /// </summary>
        [SettingsManager.Serializable("color capability")]
        ColorCapability ColorCapability { get; set; }

        /// <summary>
        /// Flag indicating whether hyperlinks should be highlighted.
        /// </summary>
        [SettingsManager.Serializable("highlighted hyperlinks")]
        bool HighlightedHyperlinks { get; set; }
        
        /// <summary>
        /// Cover image height.
        /// </summary>
        [SettingsManager.Serializable("cover image height (pixels)")]
        int CoverImageHeight { get; set; }

        /// <summary>
        /// Page summary image height.
        /// </summary>
        [SettingsManager.Serializable("page image height (pixels)")]
        int PageImageHeight { get; set; }

        /// <summary>
        /// Empty page summary image height (images are resized to fit page height).
        /// </summary>
        [SettingsManager.Serializable("empty page image height (pixels)")]
        int EmptyPageImageHeight { get; set; }

        /// <summary>
        /// Section start page summary image height (images are resized to fit page height).
        /// </summary>
        [SettingsManager.Serializable("section start page image height (pixels)")]
        int SectionStartPageImageHeight { get; set; }

        /// <summary>
        /// Targeted image width inside of an article.
        /// </summary>
        [SettingsManager.Serializable("article image preferred width (pixels)")]
        int ArticleImagePreferredWidth { get; set; }

        /// <summary>
        /// Max image height inside of an article.
        /// </summary>
        [SettingsManager.Serializable("article image maximum height (pixels)")]
        int ArticleImageMaxHeight { get; set; }

        /// <summary>
        /// Article thumbnail width.
        /// </summary>
        [SettingsManager.Serializable("article thumbnail width (pixels)")]
        int PageThumbnailWidth { get; set; }

        /// <summary>
        /// Maximum number of words in TOC article abstract.
        /// </summary>
        [SettingsManager.Serializable("maximum article abstract words")]
        int MaxArticleAbstractWords { get; set; }

        /// <summary>
        /// Maximum title length for a section name in the book TOC.
        /// </summary>
        [SettingsManager.Serializable("TOC section name maximum length")]
        int TocSectionNameMaxLength { get; set; }

        /// <summary>
        /// Maximum rows on page in TOC.
        /// </summary>
        [SettingsManager.Serializable("maximum rows on page in TOC")]
        int MaxTocRowsOnPage { get; set; }

        /// <summary>
        /// Masthead font name or path to ttf.
        /// </summary>
        [SettingsManager.Serializable("masthead font")]
        string MastheadFont { get; set; }

        /// <summary>
        /// Masthead maximum width.
        /// </summary>
        [SettingsManager.Serializable("masthead maximum width")]
        int MastheadMaxWidth { get; set; }

        /// <summary>
        /// Masthead maximum height.
        /// </summary>
        [SettingsManager.Serializable("masthead maximum height")]
        int MastheadMaxHeight { get; set; }

        /// <summary>
        /// Path inside device where MOBI's should be stored (if it differs from Kindle's default).
        /// </summary>
        [SettingsManager.Serializable("storage path")]
        string StoragePath { get; set; }
    }
}
