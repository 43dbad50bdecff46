/*
 * Static helpers for byte arrays: comparing a slice at an offset, concatenating, formatting as hex
 * text, copying a struct's marshalled layout and testing for all zeros.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace com.hp.dfm.blackjack.provider.hep.Common.Bios
{
    public static class ByteHelper
    {
        public static bool Match(byte[] array, int position, byte[] subArray)
        {
            // Returns false when subArray would run past the end. For example, array length 10,
            // position 8 and a 3-byte subArray gives 11 > 10. An empty subArray matches at any
            // position up to array.Length.
            if (subArray.Length + position > array.Length)
            {
                return false;
            }

            for (int i = 0; i < subArray.Length; i++)
            {
                if (array[position + i] != subArray[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Concatenates the inputs in argument order into one new array; with no arguments the
        /// result is empty.
        /// </summary>
        public static byte[] Combine(params byte[][] input)
        {
            int currOffset = 0;
            byte[] data = new byte[input.Sum(x => x.Length)];

            foreach (byte[] buffer in input)
            {
                Buffer.BlockCopy(buffer, 0, data, currOffset, buffer.Length);
                currOffset += buffer.Length;
            }

            return data;
        }

        public static string ByteToString(byte[] input)
        {
            // Produces text such as {0x0A,0xFF}; an empty array gives {}.
            string stringArray = "{";

            for (int i = 0; i < input.Length; i++)
            {
                stringArray = stringArray + "0x" + input[i].ToString("X2");

                if (i != input.Length - 1)
                    stringArray = stringArray + ",";
            }

            stringArray = stringArray + "}";

            return stringArray;
        }

        /// <summary>
        /// Copies the marshalled layout of a struct. The freshly allocated buffer holds nothing to
        /// delete, so fDeleteOld is false; the buffer is not freed if marshalling throws.
        /// </summary>
        public static byte[] GetBytes(object obj)
        {
            int size = Marshal.SizeOf(obj);

            byte[] bytReturn = new byte[size];

            IntPtr pnt = Marshal.AllocHGlobal(size);

            Marshal.StructureToPtr(obj, pnt, false);

            Marshal.Copy(pnt, bytReturn, 0, size);

            Marshal.FreeHGlobal(pnt);

            return bytReturn;
        }


        /// <summary>
        /// An empty array counts as all zeros and returns true.
        /// </summary>
        public static bool AllZeroes(byte[] input)
        {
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
