/*
 * Bit and nibble helpers for single bytes, array slicing, and struct-to-byte conversion through
 * temporary unmanaged memory. Bit numbers count from 0 at the least significant bit, and GetBit
 * reuses the shift test in IsBitSet.
 */
using System.Runtime.InteropServices;

namespace System
{
    public static class ByteExtension
    {
        public static int GetBit(this byte value, int bitNumber)
        {
            return value.IsBitSet(bitNumber) ? 1 : 0;
        }

        public static byte GetHighNibble(this byte value)
        {
            return (byte) ((value >> 4) & 0xf);
        }

        public static byte GetLowNibble(this byte value)
        {
            return (byte) (value & 0xf);
        }

        public static bool IsBitSet(this byte value, int bitNumber) =>
            ((value >> bitNumber) & 1) != 0;

        public static byte SetBit(this byte value, int bitNumber, bool high)
        {
            // Clearing ANDs with the inverted mask, so 0x0F with bit 2 cleared gives 0x0B.
            if (high == false)
                return (byte) (value & ~(1 << bitNumber));

            return (byte) (value | (1 << bitNumber));
        }

        public static byte GetBits(this byte value, int index, int length)
        {
            // 8 = byte size in bits
            var shiftLeft = 8 - (index + length);
            // Shifting left drops the bits above the field, and the byte cast below truncates the
            // result before the right shift drops the bits beneath it. For example, value 0xBC
            // with index 2 and length 3 gives shiftLeft 3 and shiftRight 5. Then 0xBC<<3 cast to
            // byte is 0xE0, and 0xE0>>5 is 7.
            var shiftRight = shiftLeft + index;

            return (byte) ((byte) (value << shiftLeft) >> shiftRight);
        }

        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            var result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        public static byte[] ToByteArray<T>(this T obj) where T : struct
        {
            // Marshals into an unmanaged buffer sized by Marshal.SizeOf, then copies that buffer
            // out as managed bytes. The fresh buffer holds no old structure, so none is freed.
            var rawsize = Marshal.SizeOf(obj);
            var rawdatas = new byte[rawsize];
            var handle = Marshal.AllocHGlobal(rawsize);
            Marshal.StructureToPtr(obj, handle, false);
            Marshal.Copy(handle, rawdatas, 0, rawsize);
            Marshal.FreeHGlobal(handle);
            return rawdatas;
        }

        public static void FromByteArray<T>(this byte[] bytearray, ref T obj)
            where T : struct
        {
            // Reads exactly Marshal.SizeOf(obj) bytes from the start of the array, so a shorter
            // array makes Marshal.Copy throw.
            var rawsize = Marshal.SizeOf(obj);
            var handle = Marshal.AllocHGlobal(rawsize);
            try
            {
                Marshal.Copy(bytearray, 0, handle, rawsize);
                obj = (T) Marshal.PtrToStructure(handle, obj.GetType());
            }
            finally
            {
                Marshal.FreeHGlobal(handle);
            }
        }
    }
}
