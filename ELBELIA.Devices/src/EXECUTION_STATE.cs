namespace ELBELIA.Devices
{
    using System;

    /// <summary>
    /// An enumeration of settable modes for the power management system.
    /// </summary>
    /// <remarks>
    /// Not all the values are supported on every operation system.
    /// </remarks>
    /// <seealso href="https://msdn.microsoft.com/en-us/library/windows/desktop/aa373208.aspx">Microsoft</seealso>
    [Flags]
    public enum EXECUTION_STATE : uint
    {
        /// <summary>
        /// An ES_DISPLAY_REQUIRED or ES_SYSTEM_REQUIRED flag must also be set.
        /// </summary>
        /// <remarks>
        /// The system is in a very-low-power state. To use this, the application must avoid touching any hardware such as disks, or peripherals (including graphics processing units),
        /// and the CPU (central processing unit) should be placed in its most-idle state. In addition, the network should be unused.
        /// </remarks>
        ES_AWAYMODE_REQUIRED = 0x00000040,

        /// <summary>
        /// Enables requested state to remain in effect until ES_CONTINUOUS is cleared.
        /// </summary>
        ES_CONTINUOUS = 0x80000000,

        /// <summary>
        /// Force the display on.
        /// </summary>
        ES_DISPLAY_REQUIRED = 0x00000002,

        /// <summary>
        /// Force the system on.
        /// </summary>
        ES_SYSTEM_REQUIRED = 0x00000001
    }
}
