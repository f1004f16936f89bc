/*
 * Loads publisher settings either from the application configuration section or from an XML file,
 * and loads device profiles from XML. Expands ${NAME} macros in paths from environment variables.
 * Serialize produces an indented text dump of a settings object: it reflects over the interfaces
 * the object implements, prints only properties marked with the nested SerializableAttribute, and
 * recurses into non-primitive values one tab deeper.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace IxleRio.Publishing.Mobile
{
    public static class SettingsManager
    {
        public static IPublisherSettings Load()
        {
            // The as cast gives null both when the section is missing and when it has another
            // type, so both cases raise the same error.
            PublisherConfigurationSection configurationSection = ConfigurationManager.GetSection("IxleRio/mobilePublisher") as PublisherConfigurationSection;
            if (configurationSection == null)
            {
                throw new ApplicationException("Please ensure 'IxleRio/mobilePublisher' section exists in the configuration file.");
            }
            return configurationSection;
        }

        public static IPublisherSettings LoadFromFile(string configurationFilePath)
        {
            // The path is resolved before the existence check, so the error message shows the
            // resolved path.
            configurationFilePath = IOUtility.ResolvePath(configurationFilePath);
            if (!System.IO.File.Exists(configurationFilePath))
            {
                throw new ApplicationException(string.Format("Configuration file is not found at '{0}'.", configurationFilePath));
            }
            return new XmlPublisherSettings(XElement.Load(configurationFilePath));
        }

        public static IDeviceProfileCollection LoadDeviceProfiles(string deviceProfilePath)
        {
            deviceProfilePath = IOUtility.ResolvePath(deviceProfilePath);
            if (!System.IO.File.Exists(deviceProfilePath))
            {
                throw new ApplicationException(string.Format("Device profile configuration file is not found at '{0}'.", deviceProfilePath));
            }
            return new XmlDeviceProfileCollection(XElement.Load(deviceProfilePath));
        }

        public static string Serialize(object settings)
        {
            StringBuilder sb = new StringBuilder();
            SerializeObject(settings, 0, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Marks interface properties for Serialize. When DisplayName is null or empty, the
        /// property name is printed instead.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class SerializableAttribute : Attribute
        {
            public SerializableAttribute()
                : this(null)
            { }

            public SerializableAttribute(string displayName)
            {
                DisplayName = displayName;
            }

            public string DisplayName
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Group 1 captures the word-character name inside ${...}.
        /// </summary>
        private static readonly Regex _pathMacroRegex = new Regex(@"\$\{(\w+)\}");

        internal static string ExpandPath(string path)
        {
            return _pathMacroRegex.Replace(path, ResolvePathMacro);
        }

        /// <summary>
        /// The name is upper-cased before lookup, so ${temp} reads TEMP. An unset variable leaves
        /// the macro text exactly as written.
        /// </summary>
        private static string ResolvePathMacro(Match match)
        {
            string macroName = match.Groups[1].Value.ToUpper();
            string value = Environment.GetEnvironmentVariable(macroName);
            if (value != null)
            {
                return value;
            }
            else
            {
                return match.Value;
            }
        }

        private static void SerializeObject(object obj, int indentation, StringBuilder sb)
        {
            // Properties are read from the object's interfaces only, so an attribute placed solely
            // on a concrete class property is never printed.
            Type[] interfaces = obj.GetType().GetInterfaces();
            foreach (Type type in interfaces)
            {
                System.Reflection.PropertyInfo[] propertyInfos = type.GetProperties();
                foreach (System.Reflection.PropertyInfo propertyInfo in propertyInfos)
                {
                    object[] attributes = propertyInfo.GetCustomAttributes(typeof(SerializableAttribute), true);
                    if (attributes.Length > 0)
                    {
                        string name = ((SerializableAttribute)attributes[0]).DisplayName;
                        if (string.IsNullOrEmpty(name))
                        {
                            name = propertyInfo.Name;
                        }
                        for (int i = indentation; i > 0; i--)
                        {
                            sb.Append('\t');
                        }
                        sb.Append(name).Append(" : ");

                        // A null value prints <null>. Value types and strings print on the same
                        // line via ToString; anything else starts an indented nested block.
                        object value = propertyInfo.GetValue(obj, null);
                        if (value == null)
                        {
                            sb.AppendLine("<null>");
                        }
                        else if (IsPrimitiveProperty(propertyInfo))
                        {
                            sb.AppendLine(value.ToString());
                        }
                        else
                        {
                            sb.AppendLine();
                            SerializeObject(value, indentation + 1, sb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Value types include enums and structs such as TimeSpan, so these print with ToString
        /// instead of being expanded.
        /// </summary>
        private static bool IsPrimitiveProperty(System.Reflection.PropertyInfo propertyInfo)
        {
            return propertyInfo.PropertyType.IsValueType || propertyInfo.PropertyType == typeof(string);
        }
    }
}
