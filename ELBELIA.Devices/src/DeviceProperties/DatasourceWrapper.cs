#region

using ELBELIA.Devices.DeviceProperties;

#endregion

namespace ELBELIA.Devices.DeviceProperties
{
    ///<summary>
    /// A wrapper around an <see cref="IDataSourceProperty"/>
    ///</summary>
    internal class DatasourceWrapper : DependencyWrapper, IDataSourceProperty
    {
        ///<summary>
        /// Initializes the <see cref= "DatasourceWrapper" /> class.
        ///</summary>
        ///<param name="property">The property.</param>
        ///<param name="name">The name.</param>
        ///<param name="displayName">The display name.</param>
        ///<param name="value">The value.</param>
        public DatasourceWrapper(IDataSourceProperty property, string name = null, string displayName = null,
            object value = null)
            : base(property, name, displayName, value)
        {
        }

        ///<summary>
        /// A flag indicating whether or not this property can change.
        ///</summary>
        public bool IsEnabled
        {
            get { return ((IDataSourceProperty) Property).IsEnabled; }
            set { ((IDataSourceProperty) Property).IsEnabled = value; }
        }
    }
}
