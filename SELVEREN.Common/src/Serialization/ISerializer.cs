using System.IO;

namespace SELVEREN.Common.Serialization
{
    /// <summary>
    /// Defines an interface for serializing data to and from file and streams
    /// </summary>
    /// <typeparam name="T">The type of the data to serialize as.</typeparam>
    public interface ISerializer<T>
    {
        /// <summary>
        /// Deserializes the specified file path as.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        T Deserialize(string filePath);
        /// <summary>
        /// Deserializes the data from the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        T Deserialize(Stream stream);
        /// <summary>
        /// Serializes the object to the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="objectToSerialize">The object to serialize.</param>
        void Serialize(Stream stream, T objectToSerialize);
        /// <summary>
        /// Serializes the object to a file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="objectToSerialize">The object to serialize.</param>
        void Serialize(string filePath, T objectToSerialize); 
    }
}
