/*
 * Converts between streams and strings, and gives objects a compact string form: SerializeToString
 * writes XmlSerializer output, Deflate-compresses it and Base64-encodes it, and Deserialize<T>
 * reverses those steps. CopyStream is the block copy the other methods share.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SELVEREN.Common
{
    public static class SerializationHelpers
    {
        public static string StringFromStream(Stream stream)
        {
            // A MemoryStream is read whole through ToArray, whatever its Position; other streams
            // are read from their current position to the end.
            if (stream is MemoryStream)
            {
                var stringBytes = ((MemoryStream)stream).ToArray();
                // The bytes are decoded as UTF-8 and trimmed of leading and trailing whitespace.
                return Encoding.UTF8.GetString(stringBytes, 0, stringBytes.Length).Trim();
            }

            using (var memoryStream = new MemoryStream())
            {
                CopyStream(stream, memoryStream);
                var stringBytes = memoryStream.ToArray();
                return Encoding.UTF8.GetString(stringBytes, 0, stringBytes.Length).Trim();
            }
        }

        public static void CopyStream(this Stream input, Stream output)
        {
            var buffer = new byte[65536]; // 64 KiB buffer
            int read;
            // Read returning 0 marks the end of input; output is neither flushed nor rewound.
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            // The writer is flushed but not disposed, because disposing it would also close the
            // returned stream.
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // Rewound so the caller reads from the first byte.
            stream.Position = 0;
            return stream;
        }

        public static string SerializeToString(object objectToSerialize)
        {
            // Uses the runtime type, so a derived object is serialized as itself; a null argument
            // fails here.
            var serializer = new XmlSerializer(objectToSerialize.GetType());
            using (var ms = new MemoryStream())
            {
                serializer.Serialize(ms, objectToSerialize);
                // Rewound so the copy into the compressor starts at the beginning of the XML.
                ms.Position = 0;
                using (var compressedStream = new MemoryStream())
                {
                    using (var ds = new DeflateStream(compressedStream, CompressionMode.Compress))
                    {
                        ms.CopyStream(ds);
                        // Closing the DeflateStream writes the final compressed block, so ToArray
                        // must come after it; MemoryStream.ToArray still works once the stream is
                        // closed.
                        ds.Close();
                        return Convert.ToBase64String(compressedStream.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Expects exactly the output of SerializeToString; invalid Base64 throws a
        /// FormatException.
        /// </summary>
        public static T Deserialize<T>(string serializedString)
        {
            using (var ms = new MemoryStream(Convert.FromBase64String(serializedString)))
            {
                return Deserialize<T>(ms);
            }
        }

        private static T Deserialize<T>(Stream stream)
        {
            using (var ds = new DeflateStream(stream, CompressionMode.Decompress))
            {
                using (var uncompressedStream = new MemoryStream())
                {
                    ds.CopyStream(uncompressedStream);
                    ds.Close();
                    // Rewound so the XML reader starts at the beginning of the decompressed data.
                    uncompressedStream.Seek(0, SeekOrigin.Begin);
                    var serializer = new XmlSerializer(typeof(T));
                    // DTDs are prohibited and no resolver is set, so input containing a DOCTYPE
                    // throws instead of being processed.
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (var reader = XmlReader.Create(uncompressedStream, settings))
                    {
                        return (T)serializer.Deserialize(reader);
                    }
                }
            }
        }
    }
}
