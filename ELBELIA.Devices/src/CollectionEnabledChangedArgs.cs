using System;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Event Args passed when the sync state is toggled for a device
    /// </summary>
    public class CollectionEnabledChangedArgs : EventArgs
    {
        #region Public Constructors

        public CollectionEnabledChangedArgs(bool original, bool newValue)
        {
            OriginalValue = original;
            NewValue = newValue;
        }

        #endregion Public Constructors

        /// <summary>
        /// The new value of the boolean
        /// </summary>
        public bool NewValue { get; private set; }

        /// <summary>
        /// The original value of the boolean
        /// </summary>
        public bool OriginalValue { get; private set; }
    }
}
