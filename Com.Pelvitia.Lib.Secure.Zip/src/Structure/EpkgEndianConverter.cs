/*
 * Reverses the byte order of a 2-, 4- or 8-byte field in place, starting at startIndex, but only
 * on little-endian hosts; on big-endian hosts each method returns without touching the array.
 * Because the caller's buffer is changed directly, calling a method twice on the same field
 * restores the original order. startIndex plus the field width must lie inside the array, or an
 * IndexOutOfRangeException is thrown.
 */
using System;

namespace Com.Pelvitia.Lib.Secure.Zip.Structure
{
    internal class EpkgEndianConverter
    {
        internal static void ConvertForUInt16(byte[] value, int startIndex)
        {
            if (!BitConverter.IsLittleEndian)
            {
                return;
            }

            byte b1 = value[startIndex];
            value[startIndex] = value[startIndex + 1];
            value[startIndex + 1] = b1;
        }

        internal static void ConvertForUInt32(byte[] value, int startIndex)
        {
            if (!BitConverter.IsLittleEndian)
            {
                return;
            }

            byte b1 = value[startIndex];
            byte b2 = value[startIndex + 1];

            // Swaps the outer and inner pairs, e.g. bytes 01 02 03 04 become 04 03 02 01.
            value[startIndex] = value[startIndex + 3];
            value[startIndex + 1] = value[startIndex + 2];
            value[startIndex + 2] = b2;
            value[startIndex + 3] = b1;
        }

        internal static void ConvertForUInt64(byte[] value, int startIndex)
        {
            if (!BitConverter.IsLittleEndian)
            {
                return;
            }

            byte b1 = value[startIndex];
            byte b2 = value[startIndex + 1];
            byte b3 = value[startIndex + 2];
            byte b4 = value[startIndex + 3];

            // Mirrors the bytes around the middle: byte 0 trades with 7, 1 with 6, 2 with 5 and 3
            // with 4.
            value[startIndex] = value[startIndex + 7];
            value[startIndex + 1] = value[startIndex + 6];
            value[startIndex + 2] = value[startIndex + 5];
            value[startIndex + 3] = value[startIndex + 4];
            value[startIndex + 4] = b4;
            value[startIndex + 5] = b3;
            value[startIndex + 6] = b2;
            value[startIndex + 7] = b1;
        }
    }
}
