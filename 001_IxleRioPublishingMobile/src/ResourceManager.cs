using System.Globalization;
using IxleRio.Publishing.Mobile.Resources;

namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// The library's localized strings, read from the embedded resources.
    /// </summary>
    internal static class ResourceManager
    {
        public static string GetString(string name, CultureInfo cultureInfo)
        {
            return Resource.ResourceManager.GetString(name, cultureInfo);
        }
    }
}
