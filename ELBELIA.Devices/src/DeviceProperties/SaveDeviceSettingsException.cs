/*
 * Serializable exception type for failures while saving device settings.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices.DeviceProperties
{
    [Serializable]
    public class SaveDeviceSettingsException : Exception
    {
        #region Constructors

        public SaveDeviceSettingsException()
        {
        }

        public SaveDeviceSettingsException(string message)
            : base(message)
        {
        }

        public SaveDeviceSettingsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used by runtime deserialization, which the Serializable attribute requires.
        /// </summary>
        protected SaveDeviceSettingsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
