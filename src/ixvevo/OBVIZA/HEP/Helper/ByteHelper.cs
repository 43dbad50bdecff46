/*
 * Small byte-array utilities used to build and inspect BIOS payloads: comparing, concatenating,
 * formatting, marshalling a struct to bytes and testing for all zeroes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ixvevo.OBVIZA.HEP.Helper
{
    public static class ByteHelper
    {
        /// <summary>
        /// Returns true if the array 'subArray' is found at the indicated position in the array 'array'.
        /// </summary>
        public static bool Match(byte[] array, int position, byte[] subArray)
        {
            // Rejects a sub-array that would run past the end, so the loop stays in range for a
            // non-negative position; an empty sub-array matches at any position up to
            // array.Length.
            if (subArray.Length + position > array.Length) {
                return false;
            }

            for (int i = 0; i < subArray.Length; i++) {
                if (array[position + i] != subArray[i]) {
                    return false;
                }
            }

            return true;
        }

        public static byte[] Combine( params byte[][] input)
        {
            int pos = 0;
            // Output length is the sum of the inputs, filled in argument order; three 256-byte
            // arrays give 768 bytes.
            byte[] output = new byte[input.Sum(x => x.Length)];

            foreach (var array in input)
            {
                System.Buffer.BlockCopy(array, 0, output, pos, array.Length);
                pos += array.Length;
            }

            return output;
        }

        public static string ByteToString(byte[] input)
        {
            // Produces for example {0x01,0xAB}; an empty array gives {}.
            string result = "{";
            for (int i = 0; i < input.Length; ++i)
            {
                result += "0x" + input[i].ToString("X2");
                if (i != (input.Length - 1))
                {
                    result += ",";
                }
            }
            result += "}";
            return result;
        }

        public static byte[] GetBytes(object obj)
        {
            // The struct's marshalled size sets the buffer; a Pack = 1 struct of a ushort and an
            // int gives 6 bytes.
            int size = Marshal.SizeOf(obj);
            byte[] result = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(obj, ptr, false);
            Marshal.Copy(ptr, result, 0, size);
            Marshal.FreeHGlobal(ptr);

            return result;
        }

        public static bool AllZeroes(byte[] input)
        {
            // An empty array counts as all zeroes.
            foreach (var b in input)
            {
                if (b != 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
