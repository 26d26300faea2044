/*
 * Imports the Windows SetThreadExecutionState call from kernel32; it returns the previous state,
 * or zero on failure.
 */
using System;
using System.Runtime.InteropServices;

namespace ELBELIA.Devices
{ 
    public static class KernalNativeMethods
    {
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a call failed.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern UInt32 SetThreadExecutionState(EXECUTION_STATE esFlags);
    }
}
