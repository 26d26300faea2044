/*
 * Removes an item from a generic or non-generic list and reports false, instead of throwing, when
 * the item is absent or the list refuses removal.
 */
namespace System.Collections.Generic
{
    public static class ListExtensions
    {
        public static bool TryRemove<T>(this IList<T> list, T item)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));

            if (!list.Contains(item))
                return false;

            // Remove throws for lists that cannot shrink, such as arrays or read-only wrappers,
            // and that case returns false. Only the first equal item is removed.
            try
            {
                list.Remove(item);
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        public static bool TryRemove(this IList list, object item)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));

            if (!list.Contains(item))
                return false;

            try
            {
                list.Remove(item);
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
