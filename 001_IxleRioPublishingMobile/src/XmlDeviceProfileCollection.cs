/*
 * Builds a device profile collection from the "deviceProfile" child elements (no namespace) of a
 * given element, adding them in document order. Duplicate names throw from Add. If no such child
 * exists, the collection stays empty and both Get and All throw.
 */
using System.Xml.Linq;

namespace IxleRio.Publishing.Mobile
{
    internal class XmlDeviceProfileCollection : DeviceProfileCollection
    {
        public XmlDeviceProfileCollection(XElement collectionElement)
        {
            foreach (XElement profileElement in collectionElement.Elements("deviceProfile"))
            {
                this.Add(new XmlDeviceProfileSettings(profileElement));
            }
        }
    }
}
