/*
 * Converts between 16-bit integers and bytes in a stated byte order, whatever the machine's own order.
 */
using System;
using System.Buffers.Binary;

namespace SELVEREN.Common
{
    public static class EndianAwareBitConverter
    {
        /// <summary>
        /// Reads exactly two bytes from startIndex; a null array, or fewer than two bytes left,
        /// throws from the span constructor. For bytes 12 34, Little gives 0x3412 and any other
        /// value gives 0x1234.
        /// </summary>
        public static ushort ToUInt16(byte[] value, int startIndex, Endianness endianness)
        {
            var span = new ReadOnlySpan<byte>(value, startIndex, 2);
            return endianness == Endianness.Little
                ? BinaryPrimitives.ReadUInt16LittleEndian(span)
                : BinaryPrimitives.ReadUInt16BigEndian(span);
        }

        public static short ToInt16(byte[] value, int startIndex, Endianness endianness)
        {
            // Reinterprets the same bits, so 0xFFFF becomes -1.
            return (short)ToUInt16(value, startIndex, endianness);
        }

        public static byte[] GetBytes(short value, Endianness endianness)
        {
            // The cast keeps the bit pattern, so -2 is written as FF FE in big-endian order.
            return GetBytes((ushort)value, endianness);
        }

        public static byte[] GetBytes(ushort value, Endianness endianness)
        {
            var bytes = new byte[2];
            if (endianness == Endianness.Little)
                BinaryPrimitives.WriteUInt16LittleEndian(bytes, value);
            else
                BinaryPrimitives.WriteUInt16BigEndian(bytes, value);
            return bytes;
        }
    }
}
