/*
 * Adds the client details supplied at construction to the XHTML page builder, plus a helper that
 * wraps the localized legal header text in a div with the legal-header class.
 */
using System.Xml.Linq;
using IxleRio.PressDisplay.ContentDelivery.Common;

namespace IxleRio.Publishing.Mobile
{
	internal abstract class EpubBuilder : XhtmlBuilder
	{
		protected EpubBuilder(ClientInfo clientInfo, IPublisherSettings settings, IDeviceProfileSettings deviceProfile)
			: base(settings, deviceProfile)
		{
			ClientInfo = clientInfo;
		}

		protected ClientInfo ClientInfo { get; set; }

		/// <summary>
		/// The legal header always uses the ePub format wording, whatever format the calling
		/// publisher produces.
		/// </summary>
		protected XElement BuildLegalHeader(MobileLayoutInfo mobileLayoutInfo, ClientInfo clientInfo)
		{
			return new XElement(_ns + "div",
			                    new XAttribute("class", "legal-header"),
			                    new XElement(_ns + "span", Publisher.CreateLegalHeader(mobileLayoutInfo, clientInfo, PublicationFormat.ePub)));
		}
	}
}
