/*
 * Reflection helpers that find a type's public properties carrying a given attribute and key them
 * by a value taken from that attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SELVEREN.Common
{
    public static class TypeExtensions
    {
        public static Dictionary<TKey, PropertyInfo> BuildPropertyReflectionCache<TKey, TAttribute>(
            this Type type,
            Func<TAttribute, TKey> keySelector)
            where TAttribute : Attribute
        {
            // Each attribute/property pair goes to TupleToDictionary, with keySelector applied to
            // the attribute and the property itself as the value.
            return
                type.GetPropertiesWithAttribute<TAttribute>()
                    .TupleToDictionary(keySelector, prop => prop);
        }

        public static IEnumerable<Tuple<T, PropertyInfo>> GetPropertiesWithAttribute<T>(this Type type)
            where T : Attribute
        {
            // Properties without the attribute give a null first item and are filtered out; a
            // property carrying the attribute more than once makes GetCustomAttribute throw
            // AmbiguousMatchException.
            return type.GetProperties()
                .Select(prop => new Tuple<T, PropertyInfo>(prop.GetCustomAttribute<T>(), prop))
                .Where(t => t.Item1 != null);
        }
    }
}
