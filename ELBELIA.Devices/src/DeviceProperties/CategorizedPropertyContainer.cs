/*
 * Holds one named category of device property groups, kept in ascending order of each group's
 * SortOrder. Groups are added through AddGroup, which re-sorts the list, and are read through
 * PropertyGroups, a read-only view over that same list. The copy constructor builds a separate
 * list of copied groups, so adding or removing groups on the copy leaves the source unchanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    ///  Contains <see cref="DevicePropertyGroup{T}"/>.
    /// </summary>
    public class CategorizedPropertyContainer<T>  where T : IDeviceProperty
    {
        #region Fields

        /// <summary>
        /// The only storage for groups; it is kept ordered by AddGroup.
        /// </summary>
        private readonly List<DevicePropertyGroup<T>> _propertyGroups;

        #endregion

        #region Constructors

        public CategorizedPropertyContainer(string categoryName, string categoryDisplayName, int sortOrder)
        {
            _propertyGroups = new List<DevicePropertyGroup<T>>();
            CategoryName = categoryName;
            CategoryDisplayName = categoryDisplayName;
            SortOrder = sortOrder;
        }

        /// <summary>
        ///  Copy the property grouping, not a reference to it.
        /// </summary>
        public CategorizedPropertyContainer(CategorizedPropertyContainer<T> categorizedPropertyContainer)
        {
            // A fresh list is created here so the copy never shares group storage with the source
            // container.
            _propertyGroups = new List<DevicePropertyGroup<T>>();
            CategoryName = categorizedPropertyContainer.CategoryName;
            CategoryDisplayName = categorizedPropertyContainer.CategoryDisplayName;
            SortOrder = categorizedPropertyContainer.SortOrder;

            // Each group goes through the DevicePropertyGroup copy constructor, which gives it a
            // new property list. The property elements themselves are carried over from the source
            // group's list.
            foreach (var group in categorizedPropertyContainer.PropertyGroups)
                _propertyGroups.Add(new DevicePropertyGroup<T>(group));
        }

        #endregion

        #region Public Properties

        public string CategoryName { get; private set; }
        public string CategoryDisplayName { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "This isn't that complicated.")]
        public ReadOnlyCollection<DevicePropertyGroup<T>> PropertyGroups
        {
            get
            {
                // A new wrapper is returned on each read, but it views the live list, so groups
                // added later show up in it. The groups inside it can still be changed.
                return new ReadOnlyCollection<DevicePropertyGroup<T>>(_propertyGroups);
            }
        }

        public int SortOrder { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds the <see cref="DevicePropertyGroup{T}"/> to this CategoryProperty.
        /// </summary>
        public void AddGroup(DevicePropertyGroup<T> group)
        {
            _propertyGroups.Add(group);
            // List.Sort is not stable, so groups with equal SortOrder have no guaranteed relative
            // order after an add.
            _propertyGroups.Sort((a, b) => a.SortOrder.CompareTo(b.SortOrder));
        }

        /// <summary>
        ///  Removes the <see cref="DevicePropertyGroup{T}"/> from this CategoryProperty.
        /// </summary>
        public void RemoveGroup(DevicePropertyGroup<T> group)
        {
            // Removes the first group equal to the argument; if none is present, the list is left
            // as it was.
            _propertyGroups.Remove(group);
        }
        #endregion
    }
}
