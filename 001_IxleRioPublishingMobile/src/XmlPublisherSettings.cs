/*
 * Reads publisher settings from an XML element as an alternative to the configuration section,
 * behind the same IPublisherSettings interface. OPF settings and image-service groups are built on
 * first use and cached, while the other properties read the element each time. As in the
 * configuration section, paths are expanded on every read and the regexes are rebuilt whenever
 * their pattern text changes. The fallback values come from DefaultSettings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace IxleRio.Publishing.Mobile
{
    class XmlPublisherSettings : XmlSettings, IPublisherSettings
    {
        private XElement _element;
        private XmlOPFSettings _opfSettings;
        /// <summary>
        /// Image services grouped by GroupName, with keys compared case-sensitively; built on the
        /// first call to GetImageServiceSettings.
        /// </summary>
        private Dictionary<string, List<IImageServiceSettings>> _imageServices;

        public XmlPublisherSettings(XElement element)
        {
            _element = element;
        }

        #region IPublisherSettings Members
        public IOPFSettings OPFSettings
        {
            get
            {
                if (_opfSettings == null)
                {
                    // Created once from the "opfSettings" child; if that child is missing, null is
                    // passed on.
                    _opfSettings = new XmlOPFSettings(_element.Element("opfSettings"));
                }
                
                return _opfSettings;
            }
        }

        /// <summary>
        /// Not read from XML; a caller has to assign it.
        /// </summary>
        public IDeviceProfileCollection DeviceProfiles { get; set; }

        /// <summary>
        /// On the first call, every "add" child of "imageServices" is grouped by GroupName, keeping
        /// document order within each group. Later calls look the group up in the cached
        /// dictionary, so XML edits made after that are ignored. An unknown group gets a fresh
        /// empty list, and a known group returns the cached list itself.
        /// </summary>
        public IList<IImageServiceSettings> GetImageServiceSettings(string groupName)
        {
            if (_imageServices == null)
            {
                _imageServices = new Dictionary<string, List<IImageServiceSettings>>();

                XmlImageServiceSettings imageServiceSettings;
                foreach (XElement element in _element.Element("imageServices").Elements("add"))
                {
                    imageServiceSettings = new XmlImageServiceSettings(element);
                    if (!_imageServices.ContainsKey(imageServiceSettings.GroupName))
                    {
                        _imageServices.Add(imageServiceSettings.GroupName, new List<IImageServiceSettings>());
                    }

                    _imageServices[imageServiceSettings.GroupName].Add(imageServiceSettings);
                }
            }
            List<IImageServiceSettings> imageServices;
            return _imageServices.TryGetValue(groupName, out imageServices) ? imageServices : new List<IImageServiceSettings>();
        }

        public string DeviceProfilePath
        {
            get
            {
                // Unlike the configuration section, no default is given here before expansion.
                return SettingsManager.ExpandPath(GetString(_element, "deviceProfilePath"));
            }
            set
            {
                SetValue(_element, "deviceProfilePath", value);
            }
        }

        public string BaseCssPath
        {
            get { return SettingsManager.ExpandPath(GetString(_element, "baseCssPath")); }
            set { SetValue(_element, "baseCssPath", value); }
        }

        public string ProfilePath
        {
            get { return SettingsManager.ExpandPath(GetString(_element, "profilePath")); }
            set { SetValue(_element, "profilePath", value); }
        }

        public string FontPath
        {
            get { return SettingsManager.ExpandPath(GetString(_element, "fontPath")); }
            set { SetValue(_element, "fontPath", value); }
        }

        public string ImagePath
        {
            get { return SettingsManager.ExpandPath(GetString(_element, "imagePath")); }
            set { SetValue(_element, "imagePath", value); }
        }

        private Regex _fontFileNameRegex;
        public Regex FontFileNameRegex
        {
            get
            {
                // Same caching rule as the configuration section: the compiled Regex is kept while
                // its pattern text is unchanged, and rebuilt otherwise.
                if (_fontFileNameRegex == null || !String.Equals(_fontFileNameRegex.ToString(), FontFileNameRegexPattern, StringComparison.Ordinal))
                {
                    _fontFileNameRegex = new Regex(FontFileNameRegexPattern);
                }
                return _fontFileNameRegex;
            }
            set { FontFileNameRegexPattern = value.ToString(); }
        }
        public string FontFileNameRegexPattern
        {
            get { return GetString(_element, "fontFileNameRegex"); }
            set { SetValue(_element, "fontFileNameRegex", value); }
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
        public string ImageFileNameRegexPattern
        {
            get { return GetString(_element, "imageFileNameRegex"); }
            set { SetValue(_element, "imageFileNameRegex", value); }
        }

        public Encoding Encoding
        {
            get { return Encoding.GetEncoding(EncodingName); }
            set { EncodingName = value.WebName; }
        }
        public string EncodingName
        {
            // Defaults to "UTF-8" when the value is absent.
            get { return GetString(_element, "encoding", "UTF-8"); }
            set { SetValue(_element, "encoding", value); }
        }

        public TimeSpan ImageServerTimeout
        {
            get
            {
                // If the value is absent, the text "00:02:00" is parsed into a two-minute
                // TimeSpan.
                return GetTimeSpan(_element, "imageServerTimeout", TimeSpan.Parse(DefaultSettings.ImageServerTimeout));
            }
            // Written as TimeSpan text, for example "00:02:00", which the getter can read back.
            set { SetValue(_element, "imageServerTimeout", value.ToString()); }
        }

        public bool LoadImagesFromWeb
        {
            get
            {
                return GetBoolean(_element, "loadImagesFromWeb", false);
            }
            set { SetValue(_element, "loadImagesFromWeb", value); }
        }

        public short MaxArticleImageScale
        {
            get
            {
                // Defaults to 600 when the value is absent.
                return GetInt16(_element, "maxArticleImageScale", DefaultSettings.MaxArticleImageScale);
            }
            set { SetValue(_element, "maxArticleImageScale", value); }
        }
        #endregion
    }
}
