/*
 * Carries a property's old and new values; the untyped subclass stores them as object and
 * ToTypedArgs copies them into a typed instance.
 */
using System;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    public class DevicePropertyChangedEventArgs<T> : EventArgs
    {
        public DevicePropertyChangedEventArgs(IDeviceProperty property, T oldValue, T newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public IDeviceProperty Property { get; }
        public T OldValue { get; }
        public T NewValue { get; }
    }

    public class DevicePropertyChangedEventArgs : DevicePropertyChangedEventArgs<object>
    {
        public DevicePropertyChangedEventArgs(IDeviceProperty property, object oldValue, object newValue)
            : base(property, oldValue, newValue) { }

        public DevicePropertyChangedEventArgs<T> ToTypedArgs<T>()
        {
            var typedOldValue = OldValue;
            var typedNewValue = NewValue;
            // For value types a null would make the unboxing cast below throw, so null becomes
            // default(T); for example, with T = int a null old value becomes 0.
            if (typeof(T).IsValueType)
            {
                if (typedOldValue == null)
                {
                    typedOldValue = default(T);
                }
                if (typedNewValue == null)
                {
                    typedNewValue = default(T);
                }
            }
            // A non-null value boxed as a different type still throws InvalidCastException here.
            return new DevicePropertyChangedEventArgs<T>(Property, (T)typedOldValue, (T)typedNewValue);
        }
    }
}
