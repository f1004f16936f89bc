/*
 * Reads publisher settings from a .NET configuration section and exposes them through
 * IPublisherSettings. Path properties are stored raw and expanded by SettingsManager on every
 * read. The regex and encoding properties are built from the text values stored in the section,
 * and the regexes are rebuilt whenever that text has changed. DeviceProfiles is the one member
 * that is not backed by configuration.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Text.RegularExpressions;

namespace IxleRio.Publishing.Mobile
{
    internal class PublisherConfigurationSection : ConfigurationSection, IPublisherSettings
    {
        #region IPublisherSettings Members
        /// <summary>
        /// The configuration element is private and exposed only through the interface type.
        /// </summary>
        public IOPFSettings OPFSettings
        {
            get { return PrivateOPFSettings; }
        }

        [ConfigurationProperty("opfSettings", IsRequired = true)]
        private OPFConfigurationElement PrivateOPFSettings
        {
            get { return (OPFConfigurationElement)this["opfSettings"]; }
            set { this["opfSettings"] = value; }
        }

        [ConfigurationProperty("imageServices", IsRequired = true)]
        [ConfigurationCollection(typeof(ImageServiceConfigurationElementCollection))]
        private ImageServiceConfigurationElementCollection ImageServices
        {
            get { return (ImageServiceConfigurationElementCollection)this["imageServices"]; }
            set { this["imageServices"] = value; }
        }

        /// <summary>
        /// Filters the collection on every call with an exact, case-sensitive match and returns a
        /// new list, which is empty when no entry matches.
        /// </summary>
        public IList<IImageServiceSettings> GetImageServiceSettings(string groupName)
        {
            List<IImageServiceSettings> returnValue = new List<IImageServiceSettings>();

            foreach (IImageServiceSettings item in ImageServices)
            {
                if (item.GroupName == groupName)
                {
                    returnValue.Add(item);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Plain auto-property that is not read from configuration; whoever loads the section has
        /// to assign it, or it stays null.
        /// </summary>
        public IDeviceProfileCollection DeviceProfiles { get; set; }

        [ConfigurationProperty("baseCssPath", IsRequired = true)]
        public string BaseCssPath
        {
            // The stored value stays unexpanded; only reads go through ExpandPath.
            get { return SettingsManager.ExpandPath((string)this["baseCssPath"]); }
            set { this["baseCssPath"] = value; }
        }

        [ConfigurationProperty("profilePath", IsRequired = true)]
        public string ProfilePath
        {
            get { return SettingsManager.ExpandPath((string)this["profilePath"]); }
            set { this["profilePath"] = value; }
        }

        [ConfigurationProperty("fontPath", IsRequired = true)]
        public string FontPath
        {
            get { return SettingsManager.ExpandPath((string)this["fontPath"]); }
            set { this["fontPath"] = value; }
        }

        [ConfigurationProperty("imagePath", IsRequired = true)]
        public string ImagePath
        {
            get { return SettingsManager.ExpandPath((string)this["imagePath"]); }
            set { this["imagePath"] = value; }
        }

        /// <summary>
        /// This is the only path here that is optional; it defaults to an empty string before
        /// expansion.
        /// </summary>
        [ConfigurationProperty("deviceProfilePath", DefaultValue = "")]
        public string DeviceProfilePath
        {
            get
            {
                return SettingsManager.ExpandPath((string)this["deviceProfilePath"]);
            }
            set
            {
                this["deviceProfilePath"] = value;
            }
        }

        private Regex _fontFileNameRegex;
        public Regex FontFileNameRegex
        {
            get
            {
                // The cached Regex is reused while its pattern text matches the stored pattern
                // exactly; any change, including a change of case, builds a new one.
                if (_fontFileNameRegex == null || !String.Equals(_fontFileNameRegex.ToString(), FontFileNameRegexPattern, StringComparison.Ordinal))
                {
                    _fontFileNameRegex = new Regex(FontFileNameRegexPattern);
                }
                return _fontFileNameRegex;
            }
            // The setter stores only the pattern text, so any RegexOptions on the given Regex are
            // lost, and the cache is rebuilt on the next read.
            set { FontFileNameRegexPattern = value.ToString(); }
        }
        [ConfigurationProperty("fontFileNameRegex", IsRequired = true)]
        public string FontFileNameRegexPattern
        {
            get { return (string)this["fontFileNameRegex"]; }
            set { this["fontFileNameRegex"] = value; }
        }

        private Regex _imageFileNameRegex;
        public Regex ImageFileNameRegex
        {
            get
            {
                if (_imageFileNameRegex == null || !String.Equals(_imageFileNameRegex.ToString(), ImageFileNameRegexPattern, StringComparison.Ordinal))
                {
                    _imageFileNameRegex = new Regex(ImageFileNameRegexPattern);
                }
                return _imageFileNameRegex;
            }
            set { ImageFileNameRegexPattern = value.ToString(); }
        }
        [ConfigurationProperty("imageFileNameRegex", IsRequired = true)]
        public string ImageFileNameRegexPattern
        {
            get { return (string)this["imageFileNameRegex"]; }
            set { this["imageFileNameRegex"] = value; }
        }

        [ConfigurationProperty("encoding", DefaultValue = "utf-8")]
        public string EncodingName 
        {
            get { return (string)this["encoding"]; }
            set { this["encoding"] = value; }
        }

        public Encoding Encoding
        {
            // Looked up on every read; an unknown name such as "utf9" makes GetEncoding throw.
            get { return Encoding.GetEncoding(EncodingName); }
            // Stores the encoding's web name, for example "utf-8", so it round-trips through
            // GetEncoding.
            set { EncodingName = value.WebName; }
        }

        /// <summary>
        /// The default is the text "00:02:00", which the configuration system converts to a
        /// two-minute TimeSpan.
        /// </summary>
        [ConfigurationProperty("imageServerTimeout", DefaultValue = DefaultSettings.ImageServerTimeout)]
        public TimeSpan ImageServerTimeout
        {
            get { return (TimeSpan)this["imageServerTimeout"]; }
            set { this["imageServerTimeout"] = value; }
        }

        [ConfigurationProperty("loadImagesFromWeb", DefaultValue = false)]
        public bool LoadImagesFromWeb
        {
            get { return (bool)this["loadImagesFromWeb"]; }
            set { this["loadImagesFromWeb"] = value; }
        }

        /// <summary>
        /// Defaults to 600 when the attribute is missing.
        /// </summary>
        [ConfigurationProperty("maxArticleImageScale", DefaultValue = DefaultSettings.MaxArticleImageScale)]
        public short MaxArticleImageScale
        {
            get { return (short)this["maxArticleImageScale"]; }
            set { this["maxArticleImageScale"] = value; }
        }
        #endregion
    }
}
