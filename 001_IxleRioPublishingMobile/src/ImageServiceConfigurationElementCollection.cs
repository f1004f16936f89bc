/*
 * Holds the image service elements from configuration, keyed by each element's Key value, with an
 * index-based accessor on top of the base collection.
 */
using System.Configuration;

namespace IxleRio.Publishing.Mobile
{
	internal class ImageServiceConfigurationElementCollection : ConfigurationElementCollection
	{
		#region Override methods

		protected override ConfigurationElement CreateNewElement()
		{
			return new ImageServiceConfigurationElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((ImageServiceConfigurationElement) element).Key;
		}

		#endregion

		#region Properties

		public ImageServiceConfigurationElement this[int index]
		{
			get { return (ImageServiceConfigurationElement)BaseGet(index); }
			// Assigning to a position that already holds an element removes that element first,
			// then inserts the new value at the same index.
			set
			{
				if (BaseGet(index) != null)
				{
					BaseRemoveAt(index);
				}
				BaseAdd(index, value);
			}
		}

		#endregion
	}
}
