/*
 * Holds a set of named device profiles for derived collections to fill, and gives lookup by name
 * and a read-only view of all of them. Names are matched case-insensitively, with
 * invariant-culture rules. The backing list stays null until the first profile is added, so a
 * collection that was never filled makes both Get and All throw instead of returning nothing.
 */
using System.Collections.Generic;

namespace IxleRio.Publishing.Mobile
{
    abstract class DeviceProfileCollection : IDeviceProfileCollection
    {
        /// <summary>
        /// Stays null until the first Add. Get and All both check for null so that Find never walks
        /// a missing list.
        /// </summary>
        private List<IDeviceProfileSettings> _deviceProfiles;

        #region Protected methods

        /// <summary>
        /// Adds a profile and rejects a second profile whose name matches case-insensitively; for
        /// example, "Tablet" after "tablet" throws. The first add only creates the list and skips
        /// the duplicate check, because the list is empty at that point.
        /// </summary>
        protected void Add(IDeviceProfileSettings deviceProfile)
        {
            if (_deviceProfiles == null)
                _deviceProfiles = new List<IDeviceProfileSettings>();
            else if (this.Find(deviceProfile.Name) != null)
                throw new System.ApplicationException("Device profile \"" + deviceProfile.Name + "\" is configured twice.");

            _deviceProfiles.Add(deviceProfile);
        }

        #endregion

        #region Public methods and properties

        /// <summary>
        /// Returns the profile whose name matches case-insensitively. Throws ApplicationException
        /// both when no profiles are configured and when no name matches, so callers never receive
        /// null.
        /// </summary>
        public IDeviceProfileSettings Get(string name)
        {
            if (_deviceProfiles != null)
            {
                IDeviceProfileSettings deviceProfile = this.Find(name);
                if (deviceProfile != null)
                    return deviceProfile;
            }

            throw new System.ApplicationException("Device profile \"" + name + "\" is not supported.");
        }

        /// <summary>
        /// Throws when nothing was ever added. Otherwise it returns a read-only wrapper over the
        /// live list, so callers cannot add or remove profiles through it.
        /// </summary>
        public ICollection<IDeviceProfileSettings> All
        {
            get
            {
                if (_deviceProfiles == null)
                    throw new System.ApplicationException("No device profiles configured.");

                return _deviceProfiles.AsReadOnly();
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Linear scan that returns the first case-insensitive name match, or null. Callers must
        /// make sure the list exists first.
        /// </summary>
        IDeviceProfileSettings Find(string name)
        {
            foreach (IDeviceProfileSettings deviceProfile in _deviceProfiles)
            {
                if (System.String.Equals(name, deviceProfile.Name, System.StringComparison.InvariantCultureIgnoreCase))
                    return deviceProfile;
            }

            return null;
        }

        #endregion
    }
}
