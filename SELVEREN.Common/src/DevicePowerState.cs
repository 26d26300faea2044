/*
 * Windows CE device power states passed to SetPowerRequirement (NativeMethods).
 */
namespace SELVEREN.Common
{
    public enum DevicePowerState
    {
        /// <summary>Full on</summary>
        D0 = 0,
        /// <summary>Low power state</summary>
        D1,
        /// <summary>Standby</summary>
        D2,
        /// <summary>Sleep or off</summary>
        D3,
        /// <summary>Unmapped, driver allocated power state</summary>
        D4,
        /// <summary>Maximum Device Power State (invalid)</summary>
        Max
    }
}
