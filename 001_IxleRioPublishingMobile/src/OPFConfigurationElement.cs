/*
 * Exposes OPF publishing values from a configuration element through IOPFSettings. "author",
 * "publisher" and "publicationType" are required attributes. "titleTemplate" defaults to a
 * composite format string with two placeholders, and "publicationDateFormat" defaults to a day,
 * short month and four-digit year pattern. EpubPublisher reads Publisher and PublicationType for
 * the dc:publisher and dc:type metadata.
 */
using System.Configuration;

namespace IxleRio.Publishing.Mobile
{
    internal class OPFConfigurationElement : ConfigurationElement, IOPFSettings
    {
        [ConfigurationProperty("titleTemplate", DefaultValue="{0} ({1})")]
        public string TitleTemplate
        {
            get { return (string)this["titleTemplate"]; }
            set { this["titleTemplate"] = value; }
        }

        [ConfigurationProperty("publicationDateFormat", DefaultValue = "dd MMM yyyy")]
        public string PublicationDateFormat
        {
            get { return (string)this["publicationDateFormat"]; }
            set { this["publicationDateFormat"] = value; }
        }

        [ConfigurationProperty("author", IsRequired = true)]
        public string Author
        {
            get { return (string)this["author"]; }
            set { this["author"] = value; }
        }

        [ConfigurationProperty("publisher", IsRequired=true)]
        public string Publisher
        {
            get { return (string)this["publisher"]; }
            set { this["publisher"] = value; }
        }

        [ConfigurationProperty("publicationType", IsRequired=true)]
        public string PublicationType
        {
            get { return (string)this["publicationType"]; }
            set { this["publicationType"] = value; }
        }
    }
}
