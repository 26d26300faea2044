namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    ///  Encapsulates category and group information.
    /// </summary>
    public class DevicePropertyGrouping
    {
        #region Constructors

        public DevicePropertyGrouping(string categoryName) : this(categoryName, string.Empty, 0, 0)
        {
        }

        public DevicePropertyGrouping(string categoryName, int categorySortOrder) : this(categoryName, string.Empty, categorySortOrder, 0)
        {
        }

        public DevicePropertyGrouping(string categoryName, string groupName) : this(categoryName, groupName, 0, 0)
        {
        }

        public DevicePropertyGrouping(string categoryName, string groupName, int categorySortOrder) : this(categoryName, groupName, categorySortOrder, 0)
        {
        }

        public DevicePropertyGrouping(string categoryName, string groupName, int categorySortOrder, int groupSortOrder)
        {
            if (string.IsNullOrEmpty(categoryName)) 
                throw new System.ArgumentNullException("categoryName");
            
            CategoryDisplayName = CategoryName = categoryName;
            GroupDisplayName = GroupName = groupName;
            CategorySortOrder = categorySortOrder;
            GroupSortOrder = groupSortOrder;
        }

        #endregion

        #region Public Properties
        public string CategoryDisplayName { get; set; } // This is used by the views to display the categories in a custom way.
        public string CategoryName { get; private set; }
        public int CategorySortOrder { get; private set; }
        public string GroupDisplayName { get; set; } // This is used by the views to display the group in a custom way.
        public string GroupName { get; private set; }
        public int GroupSortOrder { get; private set; }

        #endregion
    }
}
