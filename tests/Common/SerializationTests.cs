/*
 * Round-trips one sample object, including a SerializableDictionary, through the project's XML
 * serializer and through the string helpers, and compares the result field by field. NewSample
 * builds a fresh object on each call, so the expected value and the deserialized value never share
 * an instance.
 */
using System.IO;
using SELVEREN.Common;
using SELVEREN.Common.Serialization;
using Xunit;

namespace Tests.Common
{
    public class SerializationTests
    {
        public class Sample
        {
            public string Name { get; set; }
            public int[] Values { get; set; }
            public SerializableDictionary<string, int> Counts { get; set; }
        }

        /// <summary>
        /// The name holds XML special characters and the dictionary holds a zero count, so the
        /// round trip has to handle both escaping and zero values.
        /// </summary>
        private static Sample NewSample() => new Sample
        {
            Name = "grain <&> \"test\"",
            Values = new[] { 3, 1, 2 },
            Counts = new SerializableDictionary<string, int> { ["wheat"] = 12, ["corn"] = 0 }
        };

        private static void AssertSame(Sample expected, Sample actual)
        {
            Assert.Equal(expected.Name, actual.Name);
            Assert.Equal(expected.Values, actual.Values);
            Assert.Equal(expected.Counts, actual.Counts);
        }

        [Fact]
        public void XmlSerializerRoundTripsThroughFileWithDictionary()
        {
            var path = Path.GetTempFileName();
            try
            {
                var serializer = new XmlSerializer<Sample>();
                serializer.Serialize(path, NewSample());
                AssertSame(NewSample(), serializer.Deserialize(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SerializationHelpersRoundTripThroughCompressedString()
        {
            var text = SerializationHelpers.SerializeToString(NewSample());
            // The dictionary key must not appear as plain text in the serialized string.
            Assert.DoesNotContain("wheat", text);
            AssertSame(NewSample(), SerializationHelpers.Deserialize<Sample>(text));
            // Leading and trailing whitespace, including the newline, is trimmed, while the inner
            // space stays.
            Assert.Equal("a b", SerializationHelpers.StringFromStream(SerializationHelpers.GenerateStreamFromString(" a b \n")));
        }
    }
}
