/*
 * Wraps one non-generic XmlSerializer, built for typeof(T), behind typed Serialize and Deserialize
 * overloads so callers get T back without casting. Each overload forwards to the wrapped
 * serializer. The file-path overloads open a FileStream and pass it to the Stream overload, then
 * close it when the call returns. The extraTypes constructor lets the XML hold instances of the
 * listed types where T's members are declared with a base type.
 */
namespace SELVEREN.Common.Serialization
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    public class XmlSerializer<T> : IXmlSerializer<T>, ISerializer<T>
    {
        /// <summary>
        /// Built once in the constructor and reused by every call, since building a serializer for
        /// a type is costly.
        /// </summary>
        private readonly XmlSerializer _serializer;

        public XmlSerializer()
        {
            _serializer = new XmlSerializer(typeof(T));
        }

        public XmlSerializer(Type[] extraTypes)
        {
            _serializer = new XmlSerializer(typeof(T), extraTypes);
        }

        public bool CanDeserialize(XmlReader xmlReader)
        {
            return _serializer.CanDeserialize(xmlReader);
        }

        public T Deserialize(string filePath)
        {
            // FileMode.Open throws when the file does not exist. FileShare.Read lets other readers
            // open the file during the read.
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                return Deserialize(stream);
        }

        public T Deserialize(Stream stream)
        {
            // The cast fails if the XML root describes a different type than T.
            return (T)_serializer.Deserialize(stream);
        }

        public T Deserialize(TextReader textReader)
        {
            return (T)_serializer.Deserialize(textReader);
        }

        public T Deserialize(XmlReader xmlReader)
        {
            return (T)_serializer.Deserialize(xmlReader);
        }

        public T Deserialize(XmlReader xmlReader, string encodingStyle)
        {
            return (T)_serializer.Deserialize(xmlReader, encodingStyle);
        }

        public void Serialize(Stream stream, T objectToSerialize)
        {
            _serializer.Serialize(stream, objectToSerialize);
        }

        public void Serialize(string filePath, T objectToSerialize)
        {
            // FileMode.Create truncates an existing file before writing, so a failure part-way
            // leaves a partial file.
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                Serialize(stream, objectToSerialize);
        }

        public void Serialize(TextWriter textWriter, T objectToSerialize)
        {
            _serializer.Serialize(textWriter, objectToSerialize);
        }

        public void Serialize(XmlWriter xmlWriter, T objectToSerialize)
        {
            _serializer.Serialize(xmlWriter, objectToSerialize);
        }

        public void Serialize(string filePath, T objectToSerialize, XmlSerializerNamespaces namespaces)
        {
            // This FileStream constructor also truncates or creates the file, the same as the
            // two-argument Serialize overload.
            using (var stream = new FileStream(filePath, FileMode.Create))
                Serialize(stream, objectToSerialize, namespaces);
        }

        public void Serialize(Stream stream, T objectToSerialize, XmlSerializerNamespaces namespaces)
        {
            _serializer.Serialize(stream, objectToSerialize, namespaces);
        }

        public void Serialize(TextWriter textWriter, T objectToSerialize, XmlSerializerNamespaces namespaces)
        {
            _serializer.Serialize(textWriter, objectToSerialize, namespaces);
        }

        public void Serialize(XmlWriter xmlWriter, T objectToSerialize, XmlSerializerNamespaces namespaces)
        {
            _serializer.Serialize(xmlWriter, objectToSerialize, namespaces);
        }

        public void Serialize(XmlWriter xmlWriter, T objectToSerialize, XmlSerializerNamespaces namespaces, string encodingStyle)
        {
            _serializer.Serialize(xmlWriter, objectToSerialize, namespaces, encodingStyle);
        }
    }
}
