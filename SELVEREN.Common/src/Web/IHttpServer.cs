using System;

namespace SELVEREN.Common.Web
{
    /// <summary>
    /// Defines the interface of an HTTP server
    /// </summary>
    public interface IHttpServer 
    {
        /// <summary>
        /// Returns True if the server can be reached, False otherwise.
        /// </summary>
        /// <param name="serverUri">The server URI.</param>
        /// <returns>True if the server can be reached, False otherwise.</returns>
        bool IsAvailable(Uri serverUri);

        /// <summary>
        /// Posts the data to the specified URI and returns the server response.
        /// </summary>
        /// <param name="postUri">The post URI.</param>
        /// <param name="data">The data to post.</param>
        /// <param name="timeout">The time out (ms).</param>
        /// <param name="contentType">Type of the content.</param>
        /// <returns>The server response.</returns>
        string PostData(Uri postUri, byte[] data, int timeout, string contentType);
    }
}
