using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SELVEREN.Common.Serialization
{
    /// <summary>
    /// Defines an interface for a serializer that is capable of reading and writting XML payloads
    /// </summary>
    /// <typeparam name="T">the expected serialization type</typeparam> 
    public interface IXmlSerializer<T> : ISerializer<T>
    {
        /// <summary>
        /// Validates that the expected type of the XML can be deserialized
        /// to the serializer's generic type
        /// </summary>
        /// <param name="xmlReader">The XML reader containing the data.</param>
        /// <returns>True if the reader can be deserialized, false otherwise</returns>
        bool CanDeserialize(XmlReader xmlReader);
        /// <summary>
        /// Deserializes the XML from a string containing xml data
        /// </summary>
        /// <param name="textReader">The text reader containing the XML to read.</param>
        /// <returns>The instance of the deserialized object</returns>
        T Deserialize(TextReader textReader);
        /// <summary>
        /// Deserializes the XML from a XML reader
        /// </summary>
        /// <param name="xmlReader">The XML reader containing the XML to read.</param>
        /// <returns>The instance of the deserialized object</returns>
        T Deserialize(XmlReader xmlReader);
        /// <summary>
        /// Deserializes the XML from a XML reader (using an encoding style)
        /// </summary>
        /// <param name="xmlReader">The XML reader containing the XML to read.</param>
        /// <param name="encodingStyle">The XML encoding style.</param>
        /// <returns>The instance of the deserialized object</returns>
        T Deserialize(XmlReader xmlReader, string encodingStyle);
        /// <summary>
        /// Serializes the specified object to a file (using namespaces).
        /// </summary>
        /// <param name="textWriter">The text writer.</param>
        /// <param name="objectToSerialize">The object to serialize.</param>
        /// <param name="namespaces">The namespaces to include in the xml.</param>
        void Serialize(TextWriter textWriter, T objectToSerialize, XmlSerializerNamespaces namespaces);
        /// <summary>
        /// Serializes to the specified file path with namespaces.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="objectToSerialize">The object to serialize.</param>
        /// <param name="namespaces">The namespaces to include in the xml.</param>
        void Serialize(string filePath, T objectToSerialize, XmlSerializerNamespaces namespaces);
        /// <summary>
        /// Serializes the object to a stream (using namespaces)
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="objectToSerialize">The object to serialize.</param>
        /// <param name="namespaces">The namespaces to include in the xml.</param>
        void Serialize(Stream stream, T objectToSerialize, XmlSerializerNamespaces namespaces);
        /// <summary>
        /// Serializes the specified object to a file.
        /// </summary>
        /// <param name="textWriter">The text writer.</param>
        /// <param name="objectToSerialize">The object to serialize.</param>
        void Serialize(TextWriter textWriter, T objectToSerialize);
        /// <summary>
        /// Serializes the specified object to an XML writer.
        /// </summary>
        /// <param name="xmlWriter">The XML writer.</param>
        /// <param name="objectToSerialize">The object to serialize.</param>
        void Serialize(XmlWriter xmlWriter, T objectToSerialize);
        /// <summary>
        /// Serializes the specified object to an XML writer (with namespaces)
        /// </summary>
        /// <param name="xmlWriter">The XML writer.</param>
        /// <param name="objectToSerialize">The object to serialize.</param>
        /// <param name="namespaces">The namespaces to include in the xml.</param>
        void Serialize(XmlWriter xmlWriter, T objectToSerialize, XmlSerializerNamespaces namespaces);
        /// <summary>
        /// Serializes the specified object to an XML writer (namespaces, encoding style)
        /// </summary>
        /// <param name="xmlWriter">The XML writer.</param>
        /// <param name="objectToSerialize">The object to serialize.</param>
        /// <param name="namespaces">The namespaces to include in the xml.</param>
        /// <param name="encodingStyle">The encoding style.</param>
        void Serialize(XmlWriter xmlWriter, T objectToSerialize, XmlSerializerNamespaces namespaces, string encodingStyle);
    }
}
