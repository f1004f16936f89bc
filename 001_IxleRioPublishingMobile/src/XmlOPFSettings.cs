/*
 * Wraps an XML element that holds the metadata templates for an OPF package: title template, date
 * format, author, publisher and publication type. Each property reads or writes a value of the
 * same name on that element, with no default given.
 */
using System.Xml.Linq;

namespace IxleRio.Publishing.Mobile
{
    class XmlOPFSettings : XmlSettings, IOPFSettings
    {
        /// <summary>
        /// Supplied by XmlPublisherSettings from its "opfSettings" child; setters change this
        /// element in place.
        /// </summary>
        private XElement _element;

        internal XmlOPFSettings(XElement element)
        {
            _element = element;
        }

        public string TitleTemplate
        {
            get
            {
                return GetString(_element, "titleTemplate");
            }
            set
            {
                SetValue(_element, "titleTemplate", value);
            }
        }

        public string PublicationDateFormat
        {
            get
            {
                return GetString(_element, "publicationDateFormat");
            }
            set
            {
                SetValue(_element, "publicationDateFormat", value);
            }
        }

        public string Author
        {
            get
            {
                return GetString(_element, "author");
            }
            set
            {
                SetValue(_element, "author", value);
            }
        }

        public string Publisher
        {
            get
            {
                return GetString(_element, "publisher");
            }
            set
            {
                SetValue(_element, "publisher", value);
            }
        }

        public string PublicationType
        {
            get
            {
                return GetString(_element, "publicationType");
            }
            set
            {
                SetValue(_element, "publicationType", value);
            }
        }
    }
}
