using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// A set of publisher's settings.
    /// </summary>
    public interface IPublisherSettings
    {
        /// <summary>
        /// OPF settings.
        /// </summary>
        [SettingsManager.Serializable("OPF settings")]
        IOPFSettings OPFSettings { get; }

        /// <summary>
        /// Get image processing service settings by group name.
        /// </summary>
        /// <param name="groupName">Group name.</param>
        /// <returns>Collection of service settings.</returns>
        IList<IImageServiceSettings> GetImageServiceSettings(string groupName);
        
        /// <summary>
        /// Device profiles.
        /// </summary>
        IDeviceProfileCollection DeviceProfiles { get; set; }

        /// <summary>
        /// Path to the CSS file that all newspapers would use as a base.
        /// </summary>
        [SettingsManager.Serializable("base CSS path")]
        string BaseCssPath { get; set; }

        /// <summary>
        /// Path to device profile XMLs.
        /// </summary>
        [SettingsManager.Serializable("profile path")]
        string ProfilePath { get; set; }

        /// <summary>
        /// Path to font files.
        /// </summary>
        [SettingsManager.Serializable("font path")]
        string FontPath { get; set; }

        /// <summary>
        /// Path to standard image files.
        /// </summary>
        [SettingsManager.Serializable("standard images path")]
        string ImagePath { get; set; }

        /// <summary>
        /// Path to device profiles.
        /// </summary>
        [SettingsManager.Serializable("device profile path")]
        string DeviceProfilePath { get; set; }

        /// <summary>
        /// Regex for font file names.
        /// </summary>
        Regex FontFileNameRegex { get; set; }

        /// <summary>
        /// Pattern for regex for font file names.
        /// </summary>
        [SettingsManager.Serializable("font file name regex")]
        string FontFileNameRegexPattern { get; set; }

        /// <summary>
        /// Regex for image file names.
        /// </summary>
        Regex ImageFileNameRegex { get; set; }

        /// <summary>
        /// Pattern for regex for image file names.
        /// </summary>
        [SettingsManager.Serializable("image file name regex")]
        string ImageFileNameRegexPattern { get; set; }

        /// <summary>
        /// Encoding object.
        /// </summary>
        Encoding Encoding { get; set; }

        /// <summary>
        /// Encoding name.
        /// </summary>
        [SettingsManager.Serializable("encoding")]
        string EncodingName { get; set; }

        /// <summary>
        /// Image server timeout.
        /// </summary>
        [SettingsManager.Serializable("image server timeout")]
        TimeSpan ImageServerTimeout { get; set; }

        /// <summary>
        /// Flag indicating whether images should be loaded from the web.
        /// </summary>
        [SettingsManager.Serializable("load images from web")]
        bool LoadImagesFromWeb { get; set; }

        /// <summary>
        /// Maximum image scale. 
        /// </summary>
        [SettingsManager.Serializable("maximum article image scale")]
        short MaxArticleImageScale { get; set; }
    }
}
