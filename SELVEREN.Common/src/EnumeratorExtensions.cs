/*
 * Advances an enumerator one step and returns the new item, or null once it is exhausted.
 * TakeAsNullable wraps value types in a nullable so the end can be detected.
 */
using System.Collections.Generic;

namespace SELVEREN.Common
{
    public static class EnumeratorExtensions
    {
        public static T TakeOrNull<T>(this IEnumerator<T> enumerator) where T : class
        {
            if (!enumerator.MoveNext())
                return default(T);

            return enumerator.Current;
        }

        public static T? TakeAsNullable<T>(this IEnumerator<T> enumerator) where T : struct
        {
            if (!enumerator.MoveNext())
                return default(T?);

            return enumerator.Current;
        }
    }
}
