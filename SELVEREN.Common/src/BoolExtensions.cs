/*
 * Turns a boolean check into a one-line guard that throws an exception the caller builds.
 */
using System;
using SELVEREN;

namespace SELVEREN.Common
{
    public static class BoolExtensions
    {
        /// <summary>
        ///     Throws the specified exception if the value is false
        /// </summary>
        /// <param name="val"></param>
        /// <param name="ex"></param>
        public static void ThrowIfFalse(this bool val, Exception ex)
        {
            // The caller creates the exception even when it is not thrown, and its stack trace
            // starts here. A null ex makes throw raise NullReferenceException.
            if (!val)
                throw ex;
        }

        /// <summary>
        ///     Throws the specified exception if the value is true
        /// </summary>
        /// <param name="val"></param>
        /// <param name="ex"></param>
        public static void ThrowIfTrue(this bool val, Exception ex)
        {
            if (val)
                throw ex;
        }
    }
}
