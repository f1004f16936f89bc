using System;

namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// OPF package settings.
    /// </summary>
    public interface IOPFSettings
    {
        /// <summary>
        /// Title template.
        /// </summary>
        [SettingsManager.Serializable("title template")]
        string TitleTemplate { get; set; }

        /// <summary>
        /// Publication date format.
        /// </summary>
        [SettingsManager.Serializable("publication date format")]
        string PublicationDateFormat { get; set; }

        /// <summary>
        /// Author.
        /// </summary>
        [SettingsManager.Serializable("author")]
        string Author { get; set; }

        /// <summary>
        /// Publisher.
        /// </summary>
        [SettingsManager.Serializable("publisher")]
        string Publisher { get; set; }

        /// <summary>
        /// Publication type.
        /// </summary>
        [SettingsManager.Serializable("publication type")]
        string PublicationType { get; set; }
    }
}
