using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices
{
    public class ModuleCommunicationFailedException : DeviceEnableException
    {
        public ModuleCommunicationFailedException(string message, params DeviceModule[] failedModules) : base(message)
        {
            if (failedModules != null)
            {
                FailedModules = failedModules.ToList();
            }
        }

        /// <summary>
        /// List of failed modules where communication was not established.
        /// </summary>
        public IList<DeviceModule> FailedModules { get; private set; }

        /// <summary>
        /// List of failed modules where communication was not established but were not necessarily required to be online.
        /// This is used in the Sensor setup.  If all failed modules are found to be in the FailedButNotRequired list, then the sensor
        /// is allowed to proceed with a warning.
        /// </summary>
        public IList<DeviceModule> FailedButNotRequired { get; set; }
    }
}
