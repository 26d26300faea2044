/*
 * Typed view of property metadata: converts the stored object default to T with
 * Convert.ChangeType, or gives default(T) when none is set.
 */
using System;
using ELBELIA.Devices;
using SELVEREN.Common.Units;

namespace ELBELIA.Devices.DeviceProperties
{
    public class DevicePropertyValueMetaData<T> : DevicePropertyValueMetadata
    {
        #region Public Properties
        public new T DefaultValue
        {
            get { return base.DefaultValue == null ? default(T) : (T)Convert.ChangeType(base.DefaultValue, typeof(T)); }
        }
        #endregion
    }
}
