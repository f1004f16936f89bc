using System;

namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// Device settings.
    /// </summary>
    public interface IDeviceSettings
    {
        /// <summary>
        /// Name.
        /// </summary>
        [SettingsManager.Serializable("device name")]
        string Name { get; set; }

        /// <summary>
        /// Device ID.
        /// </summary>
        [SettingsManager.Serializable("device id")]
        string DeviceID { get; set; }
    }
}
