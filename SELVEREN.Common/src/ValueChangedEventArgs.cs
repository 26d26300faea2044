/*
 * Event data holding the old and new value of a change; the constructor takes the new value first.
 */
using System;

namespace SELVEREN.Common
{
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public T NewValue { get; set; }

        public T OldValue { get; set; }

        public ValueChangedEventArgs(T newValue, T oldValue)
        {
            NewValue = newValue;
            OldValue = oldValue;
        }
    }
}
