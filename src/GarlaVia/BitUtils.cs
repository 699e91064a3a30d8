/*
 * Static helpers for packing integers into byte buffers and reading them back, splitting bytes
 * into nibbles and bits, converting to and from hex text, and computing checksums and a CRC-16.
 * The Put and Get methods test BitConverter.IsLittleEndian, so the byte order written depends only
 * on the method chosen, not on the host. PutUInt32Big writes big-endian and the others use
 * little-endian. No helper checks offsets, so reading or writing past the end of an array throws
 * IndexOutOfRangeException.
 */
using System;
using System.Linq;

namespace GarlaVia
{
    public static class BitUtils
    { 
        /// <summary>
        /// Reads a little-endian signed 16-bit value and sign-extends it to int. For example, bytes
        /// 0x34 0x12 give 0x1234, and bytes 0xFF 0xFF give -1.
        /// </summary>
        public static int GetInt16(byte[] array, int offset)
        {
            var dest = new byte[2];
            if (BitConverter.IsLittleEndian)
            {
                dest[0] = array[offset];
                dest[1] = array[offset + 1];
            }
            else
            {
                dest[1] = array[offset];
                dest[0] = array[offset + 1];
            }
            return BitConverter.ToInt16(dest, 0);
        }

        /// <summary>
        /// Writes the low 16 bits of value in little-endian order. The Int16 cast drops higher
        /// bits, so 0x12345 is written as 45 23.
        /// </summary>
        public static void PutInt16(int value, byte[] array, int offset)
        {
            var src = BitConverter.GetBytes((Int16)value);
            if (BitConverter.IsLittleEndian)
            {
                array[offset] = src[0];
                array[offset + 1] = src[1];
            }
            else
            {
                array[offset] = src[1];
                array[offset + 1] = src[0];
            }
        }

        public static void PutInt32(int value, byte[] array, int offset)
        {
            var src = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                for (var i = 0; i < 4; i++)
                    array[offset + i] = src[i];
            }
            else
            {
                for (var i = 0; i < 4; i++)
                    array[offset + i] = src[3-i];
            }
        }

        public static void PutUInt32(uint value, byte[] array, int offset)
        {
            var src = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                for (var i = 0; i < 4; i++)
                    array[offset + i] = src[i];
            }
            else
            {
                for (var i = 0; i < 4; i++)
                    array[offset + i] = src[3-i];
            }
        }
        
        /// <summary>
        /// Big-endian counterpart of PutUInt32. 0x01020304 is written as 01 02 03 04, whereas
        /// PutUInt32 writes 04 03 02 01.
        /// </summary>
        public static void PutUInt32Big(uint value, byte[] array, int offset)
        {
            var src = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                for (var i = 0; i < 4; i++)
                    array[offset + i] = src[3-i];
            }
            else
            {
                for (var i = 0; i < 4; i++)
                    array[offset + i] = src[i];
            }
        }


        public static void PutInt64(long value, byte[] array, int offset)
        {
            var src = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                for (var i = 0; i < 8; i++)
                    array[offset + i] = src[i];
            }
            else
            {
                for (var i = 0; i < 8; i++)
                    array[offset + i] = src[7-i];
            }
        }

        /// <summary>
        /// max is tested first. If min is greater than max, values above max give max and every
        /// other value gives min.
        /// </summary>
        public static int Clamp(int value, int min, int max)
        {
            if (value > max)
            {
                return max;
            }
            if (value < min)
            {
                return min;
            }
            return value;
        }

        /// <summary>
        /// Tries to get nibble 4 from byte.  ie: 0xD1 returns 0xD
        /// </summary>
        public static int MostSignificantNibble(byte value)
        {
            return ((value & 0xF0) >> 4);
        }

        public static int LeastSignificantNibble(byte value)
        {
            return (value & 0x0F);
        }

        public static int Bit(byte value, int index)
        {
            // Returns 0 or 1. For example, value 0x05 with index 2 gives 1, and indexes 8 and
            // above give 0.
            return (value & (1 << index)) >> index;
        }

        public static string EncodeHexString(byte[] bytes, string separator = " ")
        {
            if (bytes == null) { throw new ArgumentNullException("bytes"); }
            // Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0A FF". An empty
            // array gives an empty string.
            return string.Join(separator, bytes.Select(x => x.ToString("X2")));
        }

        public static byte[] DecodeHexString(string hex, string separator = ":")
        {
            if (hex == null) { throw new ArgumentNullException("hex"); }
            // Separators are stripped before digits are paired. To decode EncodeHexString output
            // made with its default space, the default ":" must be overridden.
            hex = hex.Replace(separator, "");
            // Integer division halves the length, so an odd digit count drops the last character.
            // A non-hex pair makes Convert.ToByte throw FormatException.
            var result = new byte[hex.Length / 2];
            for (var i = 0; i < result.Length; ++i)
            {
                result[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return result;
        }

        public static byte Checksum8(byte[] data)
        {
            if (data == null) { throw new ArgumentNullException("data"); }
            var sum = 0;
            for (var i = 0; i < data.Length; i++)
            {
                // Keeps the running sum modulo 256, so {0xFF, 0x02} gives 0x01.
                sum = (sum + data[i]) & 0xFF;
            }
            return (byte)sum;
        }

        public static uint Checksum32(byte[] data)
        {
            if (data == null) { throw new ArgumentNullException("data"); }
            var sum = (uint)0;
            for (var i = 0; i < data.Length; i++)
            {
                // The uint sum wraps modulo 2^32 when it overflows.
                sum = ((sum + data[i]) & 0xFFFFFFFF);
            }
            return sum;
        }


        /// <summary>
        /// Computes a reflected CRC-16 with polynomial 0x8408, initial value 0xFFFF and a final
        /// complement. size limits how many leading bytes are processed, and 0 means the whole
        /// array.
        /// </summary>
        public static UInt16 CRC16(byte[] data, int size = 0)
        {
            if (data == null) { throw new ArgumentNullException("data"); }
            int temp;
            UInt16 crc = 0xffff;
            // An empty array returns 0 at once, without the byte swap below.
            if (data.Length == 0) { return (UInt16)~crc;} 
            if (size == 0) { size = data.Length; }

            for (int i = 0; i < size; ++i)
            {
                temp = 0xff & data[i];
                for (int j = 0; j < 8; ++j)
                {
                    // Bits are taken least significant first. When the low bit of the CRC differs
                    // from the next data bit, the CRC is shifted and XORed with the polynomial;
                    // otherwise it is only shifted.
                    if (((crc & 0x0001) ^ (temp & 0x01)) != 0)
                    {
                        crc = (UInt16)((crc >> 1) ^ 0x8408);
                    }
                    else
                    {
                        crc >>= 1;
                    }
                    temp >>= 1;
                }
            }
            temp = (UInt16)(~crc);
            crc = (UInt16)~crc;
            // Swaps the two bytes of the complemented CRC, so a complement of 0x1234 is returned
            // as 0x3412. The UInt16 cast cuts off the bits shifted above 16.
            crc = (UInt16)((crc << 8) | ((temp >> 8) & 0xff));
            return crc;
        }
    }
}
