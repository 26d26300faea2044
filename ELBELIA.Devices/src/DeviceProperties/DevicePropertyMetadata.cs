/*
 * Display name, optional description and an advanced flag describing a device property.
 */
using System;

namespace ELBELIA.Devices.DeviceProperties
{
    public class DevicePropertyMetadata
    {
        #region Constructors

        public DevicePropertyMetadata(string displayName)
            : this(displayName, false)
        {
        }

        public DevicePropertyMetadata(string displayName, string description)
            : this(displayName, description, false)
        {
        }

        /// <summary>
        /// The chained constructor does the null check and sets Advanced before Description is
        /// assigned.
        /// </summary>
        public DevicePropertyMetadata(string displayName, string description, bool advanced)
            : this(displayName, advanced)
        {
            Description = description;
        }

        public DevicePropertyMetadata(string displayName, bool advanced)
        {
            // Only null is rejected; an empty name is accepted. Constructors without a description
            // leave Description null.
            if (displayName == null)
                throw new ArgumentNullException("displayName");
            DisplayName = displayName;
            Advanced = advanced;
        }

        #endregion

        #region Public Properties

        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool Advanced { get; set; }

        #endregion
    }
}
