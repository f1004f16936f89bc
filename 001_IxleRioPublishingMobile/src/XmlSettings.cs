/*
 * Reads typed values from an XML element's attributes and writes values back. Overloads without a
 * default need the attribute to exist: when it is missing, Attribute returns null and reading its
 * Value throws. Overloads with a default return that default only when the attribute is absent. A
 * value that is present but cannot be parsed still throws from the parse call.
 */
using System;
using System.Xml.Linq;

namespace IxleRio.Publishing.Mobile
{
	internal abstract class XmlSettings
	{
		protected string GetString(XElement element, string name)
		{
			return element.Attribute(name).Value;
		}

		protected string GetString(XElement element, string name, string defaultValue)
		{
			var attribute = element.Attribute(name);

			if (attribute != null)
			{
				return attribute.Value;
			}

			return defaultValue;
		}

		protected int GetInt32(XElement element, string name)
		{
			// int.Parse reads the value using the current culture's number format.
			return int.Parse(element.Attribute(name).Value);
		}

		protected int GetInt32(XElement element, string name, int defaultValue)
		{
			var attribute = element.Attribute(name);

			if (attribute != null)
			{
				return int.Parse(attribute.Value);
			}

			return defaultValue;
		}

		protected short GetInt16(XElement element, string name)
		{
			return short.Parse(element.Attribute(name).Value);
		}

		protected short GetInt16(XElement element, string name, short defaultValue)
		{
			var attribute = element.Attribute(name);

			if (attribute != null)
				return short.Parse(attribute.Value);

			return defaultValue;
		}

		protected bool GetBoolean(XElement element, string name)
		{
			return bool.Parse(element.Attribute(name).Value);
		}

		protected bool GetBoolean(XElement element, string name, bool defaultValue)
		{
			var attribute = element.Attribute(name);

			if (attribute != null)
				return bool.Parse(attribute.Value);

			return defaultValue;
		}

		protected TimeSpan GetTimeSpan(XElement element, string name)
		{
			return TimeSpan.Parse(element.Attribute(name).Value);
		}

		protected TimeSpan GetTimeSpan(XElement element, string name, TimeSpan defaultValue)
		{
			var attribute = element.Attribute(name);

			if (attribute != null)
				return TimeSpan.Parse(attribute.Value);

			return defaultValue;
		}

		protected T GetEnum<T>(XElement element, string name)
		{
			// Enum names match case-insensitively, so "png" and "PNG" both parse to a member named
			// Png.
			return (T)Enum.Parse(typeof(T), element.Attribute(name).Value, true);
		}

		protected void SetValue(XElement element, string name, object value)
		{
			// SetAttributeValue adds or replaces the attribute, and a null value removes it
			// instead.
			element.SetAttributeValue(name, value);
		}
	}
}
