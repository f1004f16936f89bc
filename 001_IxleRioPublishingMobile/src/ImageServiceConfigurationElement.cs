/*
 * Maps one configuration element with required "key", "group" and "url" attributes onto
 * IImageServiceSettings. Each property reads and writes through the ConfigurationElement indexer,
 * so a missing attribute is reported by the configuration system when the section loads.
 */
using System.Configuration;

namespace IxleRio.Publishing.Mobile
{
    internal class ImageServiceConfigurationElement : ConfigurationElement, IImageServiceSettings
    {
        [ConfigurationProperty("key", IsRequired = true)]
        public string Key
        {
            get { return (string)this["key"]; }
            set { this["key"] = value; }
        }

        [ConfigurationProperty("group", IsRequired = true)]
        public string GroupName
        {
            get { return (string)this["group"]; }
            set { this["group"] = value; }
        }

        [ConfigurationProperty("url", IsRequired = true)]
        public string Url
        {
            get { return (string)this["url"]; }
            set { this["url"] = value; }
        }
    }
}
