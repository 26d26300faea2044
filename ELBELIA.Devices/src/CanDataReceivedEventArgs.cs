using System;

namespace ELBELIA.Devices
{
    /// <summary>
    ///   Holds data that is sent when a new CAN message is received.
    /// </summary>
    public class CanDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="CanDataReceivedEventArgs" /> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public CanDataReceivedEventArgs(CanData data)
        {
            Data = data;
        }

        /// <summary>
        ///   Gets <see cref="CanData" /> that was received.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public CanData Data
        {
            get;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CanDataReceivedEventArgs" /> is handled.
        /// </summary>
        /// <value>
        /// <c>true</c> if handled; otherwise, <c>false</c>.
        /// </value>
        public bool Handled
        {
            get; set;
        }
    }
}
