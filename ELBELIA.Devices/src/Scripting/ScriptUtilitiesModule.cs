using System.Threading;

namespace ELBELIA.Devices.Scripting
{
    /// <summary>
    /// Defines utility functions which can be used within python scripts for various purposes.
    /// </summary>
    public static class ScriptUtilitiesModule
    {
        /// <summary>
        /// Provides a centralized way to delay the time, that should be used in all scripts
        /// so that we can then check when scripts are using thread sleep inside of them directly.
        /// </summary>
        /// <param name="timeout"></param>
        public static void delay(int timeout)
        {
            Thread.Sleep(timeout);
        }

        /// <summary>
        /// Validation needs python identifier to be in PascalCase convention. We will alias delay to Delay
        /// so that scripts don't need to created updated.
        /// Providing a centralized way to delay the time, that should be used in all scripts
        /// so that we can then check when scripts are using thread sleep inside of them directly.
        /// </summary>
        /// <param name="timeout"></param>
        public static void Delay(int timeout)
        {
            Thread.Sleep(timeout);
        }
    }
}
