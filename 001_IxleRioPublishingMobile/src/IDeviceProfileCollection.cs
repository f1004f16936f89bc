using System.Collections.Generic;

namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// Device profile collection.
    /// </summary>
    public interface IDeviceProfileCollection
    {
        /// <summary>
        /// Get a device profile by its display name.
        /// </summary>
        /// <param name="name">Device display name.</param>
        /// <returns>Device profile.</returns>
        IDeviceProfileSettings Get(string name);

        /// <summary>
        /// Access all device profiles.
        /// </summary>
        ICollection<IDeviceProfileSettings> All { get; }
    }
}
