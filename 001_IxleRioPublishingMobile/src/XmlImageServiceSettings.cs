/*
 * Presents one image service XML element's key, group and url attributes as settings properties.
 * Reads need the attribute to exist, and writes change the wrapped element in place.
 */
using System.Xml.Linq;

namespace IxleRio.Publishing.Mobile
{
	internal class XmlImageServiceSettings : XmlSettings, IImageServiceSettings
	{
		private XElement _element;

		internal XmlImageServiceSettings(XElement element)
		{
			_element = element;
		}

		#region IImageServiceSettings members

		public string Key
		{
			get { return GetString(_element, "key"); }
			set { SetValue(_element, "key", value); }
		}

		public string GroupName
		{
			get { return GetString(_element, "group"); }
			set { SetValue(_element, "group", value); }
		}

		public string Url
		{
			get { return GetString(_element, "url"); }
			set { SetValue(_element, "url", value); }
		}

		#endregion
	}
}
