using System;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    ///  Extension methods for CategorizedPropertyContainer<T>.
    /// </summary>
    public static class CategorizedPropertyContainerExtensions
    {
        #region Static Public Methods

        /// <summary>
        ///  Combines this CategorizedPropertyContainer<T> with another instance, applying all CategoryNames, GroupNames and IDeviceProperties, adding where necessary.
        ///  This may be needed if one instance is created from the GetCategorizedProperties() method and another from the GetReadOnlyCategorizedProperties()
        ///  and they need to be compared and/or combined.  Duplicate properties are silently ignored.
        /// </summary>
        public static void Combine<T>(this CategorizedPropertyContainer<T> container1, CategorizedPropertyContainer<T> container2)
            where T : IDeviceProperty
        {
            if (container2 == null)
                throw new ArgumentNullException("container2");

            foreach (var group in container2.PropertyGroups)
            {
                var devicePropertyGroup = container1.PropertyGroups.FirstOrDefault(pg => pg.GroupName == group.GroupName);
                if (devicePropertyGroup == null)
                {
                    devicePropertyGroup = new DevicePropertyGroup<T>(group.GroupName, group.GroupDisplayName, group.SortOrder);
                    container1.AddGroup(devicePropertyGroup);
                }

                foreach (var deviceProperty in group.Properties)
                {
                    if (!devicePropertyGroup.Properties.Contains(deviceProperty))
                        devicePropertyGroup.Properties.Add(deviceProperty);
                }
            }
        }

        /// <summary>
        /// Combines this List<CategorizedPropertyContainer<T>> with another instance, applying all CategoryNames, GroupNames and IDeviceProperties, adding where necessary.
        /// This may be needed if one container instance is created from the GetCategorizedProperties() method and another from the GetReadOnlyCategorizedProperties()
        /// and they need to be compared and/or combined.  Duplicate properties are silently ignored.
        /// </summary>
        /// <param name="containerList1">First container to combine with the second containerList2, the result is saved to containerList1.</param>
        /// <param name="containerList2">the second container to combine with the first containerList1.</param>
        public static void Combine<T>(this List<CategorizedPropertyContainer<T>> containerList1, List<CategorizedPropertyContainer<T>> containerList2)
            where T : IDeviceProperty
        {
            foreach (var container1 in containerList1)
            {
                var container1Cached = container1;
                foreach (var categorizedPropertyContainer in
                    containerList2.Where(c => c.CategoryName == container1Cached.CategoryName))
                {
                    container1.Combine(categorizedPropertyContainer);
                }
            }

            foreach (var categorizedPropertyContainer in containerList2)
            {
                var categorizedPropertyContainerCached = categorizedPropertyContainer;
                if (containerList1.FirstOrDefault(c => c.CategoryName == categorizedPropertyContainerCached.CategoryName) == null)
                {
                    var tempContainer =
                        new CategorizedPropertyContainer<T>(categorizedPropertyContainer.CategoryName, categorizedPropertyContainer.CategoryDisplayName,
                            categorizedPropertyContainer.SortOrder);

                    foreach (var group in categorizedPropertyContainer.PropertyGroups)
                    {
                        var devicePropertyGroup = new DevicePropertyGroup<T>(group.GroupName, group.GroupDisplayName, group.SortOrder);
                        tempContainer.AddGroup(devicePropertyGroup);
                        foreach (var property in group.Properties)
                        {
                            devicePropertyGroup.Properties.Add(property);
                        }
                    }
                    containerList1.Add(tempContainer);
                    containerList1.Sort((a, b) => a.SortOrder.CompareTo(b.SortOrder));
                }
            }
        }

        #endregion
    }
}
