/*
 * Returns a weak reference's target, or null once the target has been collected, instead of using
 * the out-parameter form.
 */
using System;

namespace SELVEREN.Common
{
    /// <summary>
    /// Simplified interface over ugly C++ style stuff.
    /// </summary>
    public static class WeakReferenceExtensions
    {
        public static T TryGetTarget<T>(this WeakReference<T> weak)
            where T : class
        {
            T result;
            return weak.TryGetTarget(out result) ? result : default(T);
        }
    }
}
