/*
 * Holds a named, ordered set of device properties. The list is re-sorted lazily with
 * DeviceProperty.SortDeviceProperties whenever its count differs from the count at the last sort.
 */
using System;
using System.Collections.Generic;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    /// Contains properties that are logically grouped.
    /// </summary>
    public class DevicePropertyGroup<T> where T : IDeviceProperty
    {
        #region Fields

        private readonly List<T> _properties;
        /// <summary>
        /// Count recorded at the last sort; it starts at 0, so a non-empty group is sorted on its
        /// first read.
        /// </summary>
        private int _lastSortCount;

        #endregion

        #region Constructors

        public DevicePropertyGroup(string groupName, string groupDisplayName, params T[] properties) : this(groupName, groupDisplayName, 0, properties)
        { }

        public DevicePropertyGroup(string groupName, string groupDisplayName, int sortOrder, params T[] properties)
        {
            // Guards against an explicit null array; an empty params list is allowed and gives an
            // empty group.
            if(properties == null)
                throw new ArgumentNullException("properties");
            
            _properties = new List<T>(properties);
            GroupName = groupName;
            GroupDisplayName = groupDisplayName;
            SortOrder = sortOrder;
        }

        /// <summary>
        ///  Copy the property grouping, not a reference to it.
        /// </summary>
        public DevicePropertyGroup(DevicePropertyGroup<T> propertyGroup)
        {
            // Reading Properties sorts the source first if needed, and the new list holds the same
            // elements.
            _properties = new List<T>(propertyGroup.Properties);
            GroupName = propertyGroup.GroupName;
            GroupDisplayName = propertyGroup.GroupDisplayName;
            SortOrder = propertyGroup.SortOrder;
        }

        #endregion

        #region Public Properties
        public string GroupDisplayName { get; set; }
        public string GroupName { get; set; }
        public System.Collections.Generic.IList<T> Properties
        {
            get
            {
                // Example: three sorted properties, one added through the returned list, count 4 ≠
                // 3, so the list is re-sorted. A replaced element or a changed sort key leaves the
                // count unchanged, so SortProperties must then be called directly.
                if(_lastSortCount != _properties.Count)
                {
                    SortProperties();
                }

                return _properties;
            }
        }

        public void SortProperties()
        {
            _properties.Sort(DeviceProperty.SortDeviceProperties);
            _lastSortCount = _properties.Count;
        }

        public int SortOrder { get; private set; }
        #endregion

    }
}
