namespace SELVEREN.Common.Core.IO
{
    /// <summary>
    /// Defines the interface of a stream socket (sequenced, two way socket)
    /// </summary>
    public interface IStreamSocket 
    {
        /// <summary>
        /// Gets or sets the receive timeout in ms (how long to wait before timing out the receive)
        /// </summary>
        int ReceiveTimeout { get; set; }

        /// <summary>
        /// Gets a value indicating whether is connected.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Connects the specified ip address.
        /// </summary>
        /// <param name="ipAddress">The ip address (byte array of the ip addy ie: 192.168.0.255 [192,168,0,255]), must
        /// be 4 bytes</param>
        /// <param name="port">The port to connect on.</param>
        void Connect(byte[] ipAddress, int port);

        /// <summary>
        /// Receives the specified buffer from the socket.
        /// </summary>
        /// <param name="buffer">The buffer to place the data in.</param>
        /// <returns>The amount of data read</returns>
        int Receive(byte[] buffer);

        /// <summary>
        /// Sends the specified buffer to the socket.
        /// </summary>
        /// <param name="buffer">The buffer to send</param>
        int Send(byte[] buffer);

        /// <summary>
        /// Shutdowns this instance.
        /// </summary>
        void Shutdown();
    }
}
