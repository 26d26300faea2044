/*
 * Turns failed Win32 return values into a Win32Exception built from the thread's last error code,
 * with one overload for each return convention.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SELVEREN.Common
{
    public static class InteropHelper
    {
        /// <summary>
        /// For APIs that return zero on success; any other value throws.
        /// </summary>
        public static void FailOnError(int returnValue)
        {
            if (returnValue != 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// For APIs that return false on failure.
        /// </summary>
        public static void FailOnError(bool returnValue)
        {
            if (!returnValue)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// For APIs that return a null handle on failure.
        /// </summary>
        public static void FailOnError(IntPtr returnValue)
        {
            if (returnValue == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
