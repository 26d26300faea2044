/*
 * Option-style combinators over Nullable<T>: each passes a value on when one is present and yields
 * an empty Nullable otherwise.
 */
using System;

namespace SELVEREN.Common
{
    /// <summary>
    /// Provides functional style methods over native nullable types.
    /// </summary>
    public static class NullableExtensions
    {
        /// <summary>
        /// Returns other when val has a value, and empty otherwise: 1.And(2) is 2, and an empty
        /// value with And(2) is empty.
        /// </summary>
        public static T? And<T>(this T? val, T? other)
            where T : struct
        {
            return val.HasValue ? other : default(T?);
        }

        /// <summary>
        /// proc may itself return empty, unlike Map, whose result is always present when val is.
        /// </summary>
        public static TOut? FlatMap<TIn, TOut>(this TIn? val, Func<TIn, TOut?> proc)
            where TIn : struct
            where TOut : struct
        {
            return val.HasValue ? proc(val.Value) : default(TOut?);
        }

        public static TOut? Map<TIn, TOut>(this TIn? val, Func<TIn, TOut> proc)
            where TIn : struct
            where TOut : struct
        {
            return val.HasValue ? proc(val.Value) : default(TOut?);
        }

        /// <summary>
        /// Returns the first present value, so an empty value with Or((int?)3) gives 3.
        /// </summary>
        public static T? Or<T>(this T? val, T? other)
            where T : struct
        {
            return val.HasValue ? val : other;
        }

        /// <summary>
        /// Unwraps with a fallback, so the result is never null.
        /// </summary>
        public static T Or<T>(this T? val, T other)
            where T : struct
        {
            return val.HasValue ? val.Value : other;
        }

        /// <summary>
        /// Applies two Nullables as inputs.  If either has no value, returns an empty Nullable&lt;TOut&gt;.
        /// </summary>
        public static TOut? FlatMap <TIn1, TIn2, TOut>(
            Func<TIn1, TIn2, TOut> proc,
            TIn1? val1,
            TIn2? val2)
            where TIn1 : struct where TIn2 : struct where TOut : struct
        {
            // Example: FlatMap((a, b) => a + b, 2, 3) gives 5; if val1 is empty, val2 is never
            // examined. This overload is called as a plain static method, not as an extension.
            return val1.FlatMap(a => val2.FlatMap(b => new TOut?(proc(a, b))));
        }
    }
}
