/*
 * Declares platform invoke entry points, and the structures and enums they take, for volume
 * information and connection state on desktop Windows. It also covers idle timers, device power,
 * power notifications, message queues, waiting and alpha blending on Windows CE handheld devices
 * through coredll.dll and aygshell.dll. A native library is loaded only when one of its functions
 * is first called, so calling a coredll.dll function on desktop Windows fails with
 * DllNotFoundException at that call, not at startup. The power notification calls work as a chain:
 * a handle from CreateMsgQueue is passed to RequestPowerNotifications, messages are taken with
 * ReadMsgQueue, and StopPowerNotifications and CloseMsgQueue release the two handles. Structures
 * are marshalled in field order with bool as a 4-byte value, so MsgQOptions occupies 20 bytes, the
 * value its dwSize must hold.
 */
using System;
using System.Runtime.InteropServices;

namespace SELVEREN.Common
{
    /// <summary>
    /// Wrapper for external managed methods
    /// </summary>
    internal static class NativeMethods
    {

        /// <summary>
        /// Gets the volume information.
        /// </summary>
        /// <param name="pathName">Name of the path.</param>
        /// <param name="volumeNameBuffer">The volume name buffer.</param>
        /// <param name="volumeNameSize">Size of the volume name.</param>
        /// <param name="volumeSerialNumber">The volume serial number.</param>
        /// <param name="maximumComponentLength">Length of the maximum component.</param>
        /// <param name="fileSystemFlags">The file system flags.</param>
        /// <param name="fileSystemNameBuffer">The file system name buffer.</param>
        /// <param name="fileSystemNameSize">Size of the file system name.</param>
        [DllImport("kernel32.dll", SetLastError = false)]
        internal static extern bool GetVolumeInformation(string pathName, System.Text.StringBuilder volumeNameBuffer, uint volumeNameSize, ref uint volumeSerialNumber, ref uint maximumComponentLength, ref uint fileSystemFlags, System.Text.StringBuilder fileSystemNameBuffer, uint fileSystemNameSize);

        /// <summary>
        /// Determine the type of network connection.
        /// </summary>
        /// <param name="lpdwFlags">Describes the type of network connection.</param>
        /// <param name="dwReserved">Reserved</param>
        [DllImport("WININET", SetLastError = false, CharSet = CharSet.Auto)]
        internal static extern bool InternetGetConnectedState(ref InternetConnectionState lpdwFlags, int dwReserved);
        /// <summary>
        /// Resets the idle timer.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = false)]
        internal static extern void SystemIdleTimerReset();
        /// <summary>
        /// Resets the idle timer.
        /// </summary>
        [DllImport("aygshell.dll", SetLastError = true)]
        internal static extern void SHIdleTimerReset();
        /// <summary>
        /// Calls a device driver to turn a device on or off.
        /// </summary>
        /// <param name="DeviceName">The prefix of the device driver interface (DDI) entry point function name. The function name is formed by prefixing the specified string to _PowerUp and _PowerDown, respectively. If the string is NULL, the system queries the Registry subkey HKEY_LOCAL_MACHINE\Drivers\BuiltIn\CID\Power Manager\Devices for the corresponding entry point function name. This parameter is optional. The value of CID is taken from the CEPropID_TERMDEVICE_CID setting in the proper device profile. This parameter is optional.</param>
        /// <param name="State">Specifies if the device should be turned on or off. Use one of the following values: <list type="table"> <listheader> <term>Value</term> <description>Meaning</description> </listheader> <item> <term>
        /// <see cref="F:SELVEREN.Common.DevicePowerState.D0">D0</see>
        /// </term> <description>Full on</description> </item> <item> <term>
        /// <see cref="F:SELVEREN.Common.DevicePowerState.D1">D1</see>
        /// </term> <description>Low power state</description> </item> <item> <term>
        /// <see cref="F:SELVEREN.Common.DevicePowerState.D2">D2</see>
        /// </term> <description>Standby</description> </item> <item> <term>
        /// <see cref="F:SELVEREN.Common.DevicePowerState.D3">D3</see>
        /// </term> <description>Sleep or off</description> </item> <item> <term>
        /// <see cref="F:SELVEREN.Common.DevicePowerState.D4">D4</see>
        /// </term> <description>Unmapped, driver allocated power state</description> </item> <item> <term>
        /// <see cref="F:SELVEREN.Common.DevicePowerState.Max">Max</see>
        /// </term> <description>Maximum Device Power State (invalid)</description> </item> </list> <see cref="SELVEREN.Common.DevicePowerState">DevicePowerState</see> for details.</param>
        /// <param name="dwDeviceFlags">Specifies whether the request applies to a bus driver or to a functional driver. Set to POWER_NAME if the driver is a functional device, such as an LED. Set to POWER_FORCE if the request forces a device to the specified power state..</param>
        /// <param name="Name">The device name. For example, a name binding factory providing device power control composes a person name and a city name. One name binding factory might supply “COM1:” and “($power)” (where ($power) syntax denotes that the name binding factory should generate a device name mapped to CEDEVICE_POWER_STATE_POWER), plus the specific device name, such as “COM1:”, to produce “COM1:$power”. Specify NULL if DeviceName already supplies this information. This parameter is optional.</param>
        /// <param name="Reserved">Reserved for future use. Set this value to NULL.</param>
        /// <returns>The return value is ERROR_SUCCESS if successful. Otherwise, the function returns a nonzero error code. Possible error codes include the following. <list type="table"> <listheader> <term>Error code</term> <description>Description</description> </listheader> <item> <term> ERROR_BUSY </term> <description>The device driver is reconfiguring busses and is not ready to accept any power state changes. Callers should discontinue operations and allow the device driver to complete its reconfiguration. Callers should try again later.</description> </item> <item> <term> ERROR_SERVICE_NOT_ACTIVE </term> <description>SetPowerRequirement was called for a device that is not presently known to Device Manager. Device Manager acknowledges the device only if a user mode application with the correct user rights has opened an active handle to the device. Pass true for a boolean variable if the bInUse parameter of the ActivateDevice function is TRUE. Use ActivateDevice to open an active handle to the device. Before calling RequestDevicePowerState a second time, call SetPowerRequirement, and then call ReleasePowerRequirement before calling DeactivateDevice.</description> </item> <item> <term> ERROR_INVALID_FUNCTION </term> <description>This usually means a parameter is bad. The most typical cause is that the POWER_FORCE flag was not specified in the dwDeviceFlags parameter, even though the POWER_NAME flag was clear. Specifying POWER_NAME without POWER_FORCE is only valid for functional devices. If the device called SetPowerRequirement is a functional device, and the POWER_FORCE flag is also set, the call fails. Call SetPowerRequirement again without the POWER_FORCE flag.</description> </item> </list></returns>
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern int SetPowerRequirement(string DeviceName, DevicePowerState State, uint dwDeviceFlags, string Name, UInt64 Reserved);


        /// <summary>
        /// Creates or opens a message queue.
        /// </summary>
        /// <param name="name">Name of the message queue. The function uses this name to determine whether to create a new
        /// message queue or open an existing message queue. The message queue name can contain any printable characters, 
        /// except backslashes (\). To create a named queue that any process can share, prepend "\\.\Queue\" to the name 
        /// of the queue. Note that associations between names and message queues are deleted when the system resets.</param>
        /// <param name="options">Pointer to a MSGQUEUEOPTIONS structure that contains message queue properties. This parameter 
        /// must be a non-null value only if the call is creating a message queue. The values of this parameter are ignored
        /// when the function is opening an existing message queue.</param>
        [DllImport("coredll.dll", SetLastError = false)]
        internal static extern IntPtr CreateMsgQueue(string name, ref MsgQOptions options);

        /// <summary>
        /// Requests OS event notifications.
        /// </summary>
        /// <param name="hMsgQ">Message Queue Handle.</param>
        /// <param name="Flags">A bitmask specifying the notifications. This value can be a combination of Power Management definitions.</param>
        [DllImport("coredll.dll", SetLastError = false)]
        internal static extern IntPtr RequestPowerNotifications(IntPtr hMsgQ, uint Flags);

        /// <summary>
        /// Stop reciving OS event messages.
        /// </summary>
        /// <param name="handle">Notification Handle.</param>
        [DllImport("coredll.dll", SetLastError = false)]
        internal static extern uint StopPowerNotifications(IntPtr handle);

        /// <summary>
        /// Retrieves the current power state of the device.
        /// </summary>
        /// <param name="pBuffer">Pointer to a buffer that receives information about the current power state. If this parameter is NULL, only the return value will be set.</param>
        /// <param name="Length">Length, in characters, of the buffer pointed to by pBuffer.</param>
        /// <param name="pFlags">Pointer to a bitmask that specifies the current power state. This parameter can be one or more of the following Power state values...
        /// POWER_STATE_ON 
        /// Full power. The device is working.
        /// POWER_STATE_BACKLIGHT 
        /// Primary display backlight. The device is working. The backlight can be turned off.
        /// POWER_STATE_USERIDLE 
        /// User idle timeout reached.
        /// POWER_STATE_IDLE 
        /// Full power with idle timeout—that is, NUI backlight turned off; no work being done but continuous display update possible.
        /// POWER_STATE_SUSPEND 
        /// Suspended. The device is mostly off and consuming very little power. The system can restart quickly.
        /// POWER_STATE_OFF 
        /// Off. The device is off and is consuming no power. The device must perform a cold boot to restart.
        /// POWER_STATE_UNKNOWN 
        /// The device power state is unknown. This is the initial state of a primary display driver. When a primary display driver receives this value from GetSystemPowerState, the driver should not call SetDisplayPowerState.
        /// POWER_STATE_CRITICAL 
        /// Critical off. The device is off, and the off was not user initiated. The system shuts the device off to preserve the device under critical conditions. The device must perform a cold boot to restart.
        /// POWER_STATE_RESET 
        /// Reset. The device is resetting. This power message is sent to the system right before the system is reset. When receiving this message, you can access a custom power state variable that is preserved through a reset. That variable will be the power state of the device before the reset occurs. The custom power state variable is described in "Power Manager Overview."
        /// POWER_STATE_PASSWORD
        /// Screen blanking reached.</param>
        /// <returns>
        /// The return value is ERROR_SUCCESS if successful. Otherwise, the function returns a nonzero error code, defined in Winerror.h. Possible error codes include the following. ERROR_CALL_NOT_IMPLEMENTED 
        /// The event is not a recognized power event. 
        /// ERROR_INSUFFICIENT_BUFFER 
        /// 
        /// The buffer is too small to hold the requested data. 
        /// 
        /// </returns>
        [DllImport("coredll.dll", SetLastError = false)]
        internal static extern uint GetSystemPowerState(System.Text.StringBuilder pBuffer, uint Length, out uint pFlags);

        /// <summary>
        /// Closes a message queue.
        /// </summary>
        /// <param name="handle">Message queue handle.</param>
        [DllImport("coredll.dll", SetLastError = false)]
        internal static extern bool CloseMsgQueue(IntPtr handle);

        /// <summary>
        /// Retrieves the next message from the message queue and deletes it from the queue.
        /// </summary>
        /// <param name="hMsgQ">Message queue handle.</param>
        /// <param name="lpBuffer">Pointer to a buffer that receives the message read.</param>
        /// <param name="cbBufSize">Size, in bytes, of the buffer indicated by lpBuffer. This must be at least the cbMaxMessage 
        /// member of the MSGQUEUEOPTIONS structure specified when the message queue was created or opened.</param>
        /// <param name="lpNumRead">Pointer to the size, in bytes, of the message received.</param>
        /// <param name="dwTimeout">Time-out interval, in milliseconds. The function returns if the interval elapses, even 
        /// if no messages are in the queue. Specify zero to have the function return immediately if the queue is empty. 
        /// Specify INFINITE to wait indefinitely. If dwTimeout is zero and there is no message in the queue, ReadMsgQueue 
        /// returns ERROR_FILE_NOT_FOUND. The return value of ReadMsgQueue will be zero if it timed out before reading a 
        /// message from the queue.</param>
        /// <param name="pdwFlags">Flags for the read operation. This parameter can be one of the following values... 
        /// MSGQUEUE_MSGALERT 
        /// The given message queue received a message of type MSGQUEUE_MSGALERT and the write time of that message is not later than the write time of the given message queue.
        /// MSGQUEUE_NOPRECOMMIT 
        /// No precommit.</param>
        [DllImport("coredll.dll", SetLastError = false)]
        internal static extern bool ReadMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, uint cbBufSize, ref uint lpNumRead, int dwTimeout, ref uint pdwFlags);

        /// <summary>
        /// Blocks until the handle is signalled or the wait in milliseconds elapses; a queue handle
        /// from CreateMsgQueue is signalled while a message is waiting. The result is 0
        /// (WAIT_OBJECT_0) when signalled and 0x102 (WAIT_TIMEOUT) on timeout, and passing -1 as
        /// wait means INFINITE.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = false)]
        internal extern static uint WaitForSingleObject(IntPtr handle, int wait);


        /// <summary>
        /// Displays bitmaps that have transparent or semitransparent pixels.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = false)]
        internal static extern int AlphaBlend(
            IntPtr hdcDest, // handle to destination DC
            int xDest, // x-coord of upper-left corner
            int yDest, // y-coord of upper-left corner
            int cxDest, // destination width
            int cyDest, // destination height
            IntPtr hdcSource,// handle to source DC
            int xSrc, // x-coord of upper-left corner
            int ySrc, // y-coord of upper-left corner
            int cxSrc, // source width
            int cySrc, // source height
            BlendFunction blendFunction // alpha-blending function
            );



    }
    /// <summary>
    /// Represents the type and state of  a network connection
    /// </summary>
    [Flags]
    internal enum InternetConnectionState
    {
        /// <summary>
        /// There is a modem connection.
        /// </summary>
        INTERNET_CONNECTION_MODEM = 0x1,
        /// <summary>
        /// There is a local area network (LAN) connection.
        /// </summary>
        INTERNET_CONNECTION_LAN = 0x2,
        /// <summary>
        /// There is a connection through a proxy server.
        /// </summary>
        INTERNET_CONNECTION_PROXY = 0x4,
        /// <summary>
        /// The remote access service is installed.
        /// </summary>
        INTERNET_RAS_INSTALLED = 0x10,
        /// <summary>
        /// The computer is in offline mode.
        /// </summary>
        INTERNET_CONNECTION_OFFLINE = 0x20,
        /// <summary>
        /// A connection is being configured.
        /// </summary>
        INTERNET_CONNECTION_CONFIGURED = 0x40,
    }
    /// <summary>
    /// Message queue options
    /// </summary>
    internal struct MsgQOptions
    {
        /// <summary>
        /// Size, in bytes, of the structure.
        /// </summary>
        public uint dwSize;
        /// <summary>
        /// Reserved for future use. Specify zero.
        /// </summary>
        public uint dwFlags;
        /// <summary>
        /// Maximum number of messages that can be stored in the queue at any one time.
        /// </summary>
        public uint dwMaxMessages;
        /// <summary>
        /// Maximum size, in bytes, of any message that can be stored in the queue.
        /// </summary>
        public uint cbMaxMessage;
        /// <summary>
        /// Boolean value indicating the type of access for the message queue. If this value is nonzero, the calling process 
        /// can read messages from the queue. The calling process can always write messages to the queue.
        /// </summary>
        public bool bReadAccess;
    }
    /// <summary>
    /// Provides information about a user-defined color blending format
    /// </summary>
    internal struct BlendFunction
    {
        /// <summary>
        /// Must be AC_SRC_OVER.
        /// </summary>
        public byte BlendOp;
        /// <summary>
        /// Must be zero.
        /// </summary>
        public byte BlendFlags;
        /// <summary>
        /// Specifies an alpha transparency value to be used on the entire source bitmap. The SourceConstantAlpha 
        /// value is combined with any per-pixel alpha values in the source bitmap. If you set SourceConstantAlpha 
        /// to 0, it is assumed that your image is transparent. Set the SourceConstantAlpha value to 255 (opaque) 
        /// when you only want to use per-pixel alpha values.
        /// </summary>
        public byte SourceConstantAlpha;
        /// <summary>
        /// Must be either ZERO, or AC_SRC_ALPHA.
        /// </summary>
        public byte AlphaFormat;
    }
    /// <summary>
    /// Represents the alpha blending operation
    /// </summary>
    internal enum BlendOperation : byte
    {
        /// <summary>
        /// Specifies alpha-blending using the alpha channel of the source (per-pixel alpha).
        /// </summary>
        AC_SRC_OVER = 0x00
    }
    /// <summary>
    /// if the source bitmap alpha channel does not required
    /// </summary>
    internal enum BlendFlags : byte
    {
        /// <summary>
        /// The only value accepted for the BlendFlags field of BlendFunction, which holds it as a
        /// plain byte.
        /// </summary>
        Zero = 0x00
    }
    /// <summary>
    /// AlphaFormat for the blending processs
    /// </summary>
    internal enum AlphaFormat : byte
    {
        /// <summary>
        /// This flag is set when the bitmap has an Alpha channel (that is, per-pixel alpha). 
        /// Note that the APIs use premultiplied alpha, which means that the red, green and blue 
        /// channel values in the bitmap must be premultiplied with the alpha channel value.
        /// </summary>
        AC_SRC_ALPHA = 0x01
    }
    /// <summary>
    /// Bounds for BlendFunction.SourceConstantAlpha, which is a plain byte, so these values are
    /// cast when placed there. Opaque leaves only the per-pixel alpha in effect and Transparent
    /// hides the source; values between them scale the source proportionally, so 128 roughly halves
    /// its opacity.
    /// </summary>
    internal enum SourceConstancAlpha : byte
    {
        /// <summary>
        /// Fully Transparent
        /// </summary>
        Transparent = 0,
        /// <summary>
        /// Fully Opaque
        /// </summary>
        Opaque = 255
    }

}
