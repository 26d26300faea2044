/*
 * Null-checking helpers that run one delegate when an object is non-null and otherwise fall back
 * to null, an empty Nullable or a second delegate. For a non-nullable value-type argument the null
 * test always passes, so the delegate for the present case always runs. Apart from ThrowIfNull,
 * these are plain static methods rather than extensions.
 */
using System;

namespace SELVEREN.Common
{
    public static class ObjectExtensions
    {
        public static TOut NullableFlatMap<TIn, TOut>(TIn obj, Func<TIn, TOut> proc)
            where TOut : class
        {
            return obj != null ? proc(obj) : null;
        }

        public static TOut? NullableFlatMap<TIn, TOut>(TIn obj, Func<TIn, TOut?> proc)
            where TOut : struct
        {
            return obj != null ? proc(obj) : new TOut?();
        }

        /// <summary>
        /// Both branches yield the same TOut, so one call replaces an if/else around a possibly
        /// null value.
        /// </summary>
        public static TOut NullableMatch<TObj, TOut>(
            TObj obj,
            Func<TObj, TOut> some,
            Func<TOut> none)
        {
            return obj != null ? some(obj) : none();
        }

        public static TOut NullableMatchNoArg<TOut>(
            object obj,
            Func<TOut> some,
            Func<TOut> none)
        {
            // Works like NullableMatch, but some receives no argument.
            return obj != null ? some() : none();
        }

        public static void NullableMatchVoid<TObj>(TObj obj, Action<TObj> some, Action none)
        {
            if (obj != null)
            {
                some(obj);
            }
            else
            {
                none();
            }
        }

        public static TOut? NullableMap<TObj, TOut>(TObj obj, Func<TObj, TOut> proc)
            where TOut : struct
        {
            return obj != null ? proc(obj) : new TOut?();
        }

        public static T NullableOr<T>(T obj, T other)
            where T : class
        {
            // Returns other only when obj is null, and other may itself be null.
            return obj ?? other;
        }

        /// <summary>
        /// Throws the exception instance the caller built, so its stack trace starts here.
        /// </summary>
        public static void ThrowIfNull(this object obj, Exception ex)
        {
            if (obj == null)
            {
                throw ex;
            }
        }
    }
}
