namespace ELBELIA.Devices
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Can port interface.
    /// </summary>
    public interface ICanPort : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether the etherent port is open.
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// Gets the list of known communicating addresses.
        /// </summary>
        IEnumerable<byte> CommunicatingAddresses { get; }

        /// <summary>
        /// Open the port.
        /// </summary>
        void Open();

        /// <summary>
        /// Event fired when data is received.
        /// </summary>
        event EventHandler<CanDataReceivedEventArgs> CanDataReceived;

        /// <summary>
        /// Event fired when an error is received.
        /// </summary>
        event EventHandler<CanErrorReceivedEventArgs> CanErrorReceived;

        /// <summary>
        /// Write data to a destination.
        /// </summary>
        /// <param name="canAddress">Address of the destination.</param>
        /// <param name="commandId">Command id being sent.</param>
        /// <param name="data">Data payload.</param>
        /// <returns>0 for success.</returns>
        int Write(byte canAddress, byte commandId, byte[] data);

        /// <summary>
        /// Write CAN data o a destination.
        /// </summary>
        /// <param name="data">The CAN data to write.</param>
        /// <returns>0 for success.</returns>
        int Write(CanData data);

        /// <summary>
        /// Write a command to the CAN port.
        /// </summary>
        /// <param name="frame">The command to write.</param>
        /// <returns>0 for success.</returns>
        int Write(CanFrame frame);

        /// <summary>
        /// Check and update if the can port is connected.
        /// </summary>
        /// <returns>true if the port is connected</returns>
        bool CheckConnection();
    }
}
