/*
 * Calls the native connected-state query on every read, discards the flags it fills and returns
 * only its result.
 */
using SELVEREN.Common;

namespace SELVEREN.Common
{
    public static class ConnectionStatus
    {
        public static bool InternetConnectionActive
        {
            get
            {
                var state = default(InternetConnectionState);
                return (NativeMethods.InternetGetConnectedState(ref state, 0));
            }
        }
    }
}
