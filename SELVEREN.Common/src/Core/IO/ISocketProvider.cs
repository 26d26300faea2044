namespace SELVEREN.Common.Core.IO
{
    /// <summary>
    /// Defines the interface of a provider for streaming sockets
    /// </summary>
    public interface ISocketProvider
    {
        /// <summary>
        /// Creates a new socket that can be connected to.
        /// </summary>
        /// <returns>A streaming socket</returns>
        IStreamSocket CreateStream();
    }
}
