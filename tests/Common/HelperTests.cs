/*
 * Exercises the shared helpers on small literal inputs and compares the results with values worked
 * out by hand. The helpers covered are version decoding, endian-aware byte conversion and bit
 * access, collection and dictionary lookups, nullable mapping, reflection and expression name
 * lookup, XML attribute reads, file hashing and file name checks. A temporary file backs the
 * hashing case and is removed before the missing-file check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Xml;
using SELVEREN.Common;
using SELVEREN.Common.Extensions;
using SELVEREN.Common.IO;
using Xunit;

namespace Tests.Common
{
    public class HelperTests
    {
        /// <summary>
        /// Sequential layout fixes the order of A and B for the byte round trip below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Pair
        {
            public short A;
            public byte B;
        }

        /// <summary>
        /// Only One and Two carry a Description, so Plain must be left out of the reflection cache.
        /// </summary>
        private class Described
        {
            [Description("first")] public int One { get; set; }
            public int Plain { get; set; }
            [Description("second")] public string Two { get; set; }
        }

        /// <summary>
        /// Each case pairs an assembly revision with its expected suffix. For example, 30012 gives
        /// beta.12 and 20005 gives alpha.5. The resulting Version keeps only the remainder as its
        /// revision, which is 0 for a plain release.
        /// </summary>
        [Theory]
        [InlineData(30012, "1.2.3-beta.12", 12)]
        [InlineData(20005, "1.2.3-alpha.5", 5)]
        [InlineData(40000, "1.2.3", 0)]
        [InlineData(7, "1.2.3-dev.7", 7)]
        public void JsVersionDecodesBuildType(int revision, string semantic, int build)
        {
            var version = JsVersion.FromAssemblyVersion(new Version(1, 2, 3, revision));
            Assert.Equal(semantic, version.SemanticVersion);
            Assert.Equal(new Version(1, 2, 3, build), version.Version);
        }

        [Fact]
        public void BitConverterAndByteHelpersHonourOrderAndBits()
        {
            Assert.Equal(new byte[] { 0x12, 0x34 }, EndianAwareBitConverter.GetBytes((ushort)0x1234, Endianness.Big));
            // -2 as a short is 0xFFFE, so little endian writes the low byte FE first.
            Assert.Equal(new byte[] { 0xFE, 0xFF }, EndianAwareBitConverter.GetBytes((short)-2, Endianness.Little));
            // Reading starts at index 1, so the leading 0 is skipped, and 34 12 read as little
            // endian gives 0x1234.
            Assert.Equal(0x1234, EndianAwareBitConverter.ToUInt16(new byte[] { 0, 0x34, 0x12 }, 1, Endianness.Little));
            Assert.Equal(-2, EndianAwareBitConverter.ToInt16(new byte[] { 0xFF, 0xFE }, 0, Endianness.Big));
            byte b = 0xBC;
            // 0xBC is 1011 1100. Three set bits starting at bit 2 give 7, the nibbles are B and C,
            // bit 7 is set and bit 6 is clear.
            Assert.Equal((7, 0xB, 0xC, 1, 0), (b.GetBits(2, 3), b.GetHighNibble(), b.GetLowNibble(), b.GetBit(7), b.GetBit(6)));
            // 0x0F with bit 2 cleared is 0x0B; with bit 7 set it is 0x8F.
            Assert.Equal(0x0B, ((byte)0x0F).SetBit(2, false));
            Assert.Equal(0x8F, ((byte)0x0F).SetBit(7, true));
            Assert.Equal(new[] { 2, 3 }, new[] { 1, 2, 3, 4 }.SubArray(1, 2));
            var pair = new Pair();
            // The struct is turned into bytes and copied back by ref into a separate instance, so
            // -300 and 9 must survive the trip.
            new Pair { A = -300, B = 9 }.ToByteArray().FromByteArray(ref pair);
            Assert.Equal((-300, 9), (pair.A, pair.B));
        }

        [Fact]
        public void CollectionHelpersBatchLookUpAndRemove()
        {
            // The last batch holds the two items left over and is not padded.
            Assert.Equal(new[] { new[] { 1, 2, 3 }, new[] { 4, 5 } }, Enumerable.Range(1, 5).Batch(3));
            // Called through its class name, so the call binds to this helper rather than to
            // LINQ's Append.
            Assert.Equal(new[] { 1, 2, 3 }, EnumerableExtensions.Append(new[] { 1, 2 }, 3));
            Assert.Equal(14, new[] { 3, 7 }.MaxOrDefault(x => x * 2, -1));
            Assert.Equal(-1, new int[0].MinOrDefault(x => x, -1));
            // Tuple elements are evaluated left to right, so the three calls take a, then b, then
            // null once the sequence is used up.
            Assert.Equal(("a", "b", null), new[] { "a", "b" }.Enumerate(e => (e.TakeOrNull(), e.TakeOrNull(), e.TakeOrNull())));
            Assert.Equal((5, null), new[] { 5 }.Enumerate(e => (e.TakeAsNullable(), e.TakeAsNullable())));

            var counts = new Dictionary<string, int> { ["a"] = 0 };
            // A stored 0 comes back as 0, not null, so a zero value can be told apart from a
            // missing key.
            Assert.Equal((0, null), (counts.GetValueAsNullable("a"), counts.GetValueAsNullable("b")));
            // An existing key keeps its stored value and the factory result is not used. A missing
            // key gets the factory value stored, as the next two lines show.
            Assert.Equal(0, counts.GetOrCreateValue("a", () => 5));
            Assert.Equal(5, counts.GetOrCreateValue("b", () => 5));
            Assert.Equal(5, counts["b"]);
            counts.Override("a", 9);
            Assert.False(System.Collections.Generic.DictionaryExtensions.TryAdd(counts, "a", 1));
            Assert.Equal(9, counts["a"]);
            // The first removal succeeds; the second reports false because the key is already
            // gone.
            Assert.True(counts.TryRemove("a") && !counts.TryRemove("a"));
            var names = new Dictionary<string, string> { ["x"] = "y" };
            Assert.Equal(("y", null), (names.GetValueOrNull("x"), names.GetValueOrNull("z")));

            var list = new List<int> { 1, 2, 1 };
            // Only the first matching item is removed, leaving {2, 1}.
            Assert.True(list.TryRemove(1));
            Assert.Equal(new[] { 2, 1 }, list);
            Assert.False(list.TryRemove(9));
            // An array has a fixed size, so removal is expected to report false even though it
            // holds 1.
            Assert.False(new[] { 1 }.TryRemove(1));
        }

        [Fact]
        public void OptionHelpersPassValuesOnlyWhenPresent()
        {
            int? two = 2, none = null;
            Assert.Equal(6, two.Map(x => x * 3));
            Assert.Null(none.Map(x => x * 3));
            Assert.Equal(7, none.Or(7));
            // FlatMap passes on the function's own null, because 2 is not above 5.
            Assert.Null(two.FlatMap(x => x > 5 ? x : (int?)null));
            // The two-argument form adds only when both values are present; one null gives null.
            Assert.Equal(5, NullableExtensions.FlatMap((a, b) => a + b, two, (int?)3));
            Assert.Null(NullableExtensions.FlatMap((a, b) => a + b, none, (int?)3));
            Assert.Equal(1, ObjectExtensions.NullableMatch("x", s => s.Length, () => -1));
            Assert.Equal(-1, ObjectExtensions.NullableMatch((string)null, s => s.Length, () => -1));
            Assert.Equal(3, ObjectExtensions.NullableFlatMap("abc", s => (int?)s.Length));
            Assert.Equal("b", ObjectExtensions.NullableOr(null, "b"));
            var error = new InvalidOperationException();
            // ThrowIfNull must throw the very instance it was given.
            Assert.Same(error, Assert.Throws<InvalidOperationException>(() => ((object)null).ThrowIfNull(error)));
        }

        [Fact]
        public void ReflectionExpressionAndXmlHelpersFindNames()
        {
            var cache = typeof(Described).BuildPropertyReflectionCache<string, DescriptionAttribute>(a => a.Description);
            // Keys are the description texts and values the properties. The list is sorted so the
            // check does not depend on the cache's enumeration order.
            Assert.Equal(new[] { "first:One", "second:Two" }, cache.Select(p => p.Key + ":" + p.Value.Name).OrderBy(s => s));
            var text = "abc";
            // Three overloads are covered: a closure over a local, a lambda over a parameter, and
            // one that names both the parameter type and the result type.
            Assert.Equal("Length", ExpressionExtensions.GetPropertyName(() => text.Length));
            Assert.Equal("Length", ExpressionExtensions.GetPropertyName<string>(s => s.Length));
            Assert.Equal("Name", ExpressionExtensions.GetPropertyName<Type, string>(t => t.Name));

            var doc = new XmlDocument();
            doc.LoadXml("<a x=\"1\">text</a>");
            Assert.Equal("1", doc.DocumentElement.GetAttributeValueOrNull("x"));
            Assert.Null(doc.DocumentElement.GetAttributeValueOrNull("y"));
            // FirstChild is the text node, which has no attributes, so the helper must return null
            // there as well.
            Assert.Null(doc.DocumentElement.FirstChild.GetAttributeValueOrNull("x"));
        }

        [Fact]
        public void FileHashFollowsContentAndFileNamesAreChecked()
        {
            // GetTempFileName creates the file, which is written, hashed and then deleted in
            // finally.
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "abc");
                var first = FileIntegrity.GetFileHash(path);
                Assert.True(first.Length >= 8);
                // Hashing the same content twice gives the same value, while changing one letter
                // gives a different one.
                Assert.Equal(first, FileIntegrity.GetFileHash(path));
                File.WriteAllText(path, "abd");
                Assert.NotEqual(first, FileIntegrity.GetFileHash(path));
            }
            finally
            {
                File.Delete(path);
            }
            // Once the file is deleted, the hash call throws instead of returning a value.
            Assert.Throws<FileNotFoundException>(() => FileIntegrity.GetFileHash(path));
            // A slash is not allowed in a file name, while a space and a dot are.
            Assert.True(HelperMethods.ContainsInvalidFileNameCharacters("a/b.txt"));
            Assert.False(HelperMethods.ContainsInvalidFileNameCharacters("curve 1.xml"));
        }
    }
}
