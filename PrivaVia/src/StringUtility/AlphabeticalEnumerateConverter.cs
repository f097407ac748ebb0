using System;
using System.Linq;

namespace PrivaVia.StringUtility
{
    /// <summary>
    /// Converts a positive integer index into a base-26 letter representation:
    /// <para>Number 1 - 26 -> A - Z</para>
    /// <para>Number 27 - 702 -> AA - ZZ</para>
    /// <para>Number 703 - 18278 -> AAA - ZZZ</para>
    /// <para>and so on. Zero and negative values give an empty string.</para>
    /// </summary>
    public class AlphabeticalEnumerateConverter
    {
        // Smallest value represented by 1, 2, 3, ... letters
        static readonly ulong[] digitMins = { 1, 27, 703, 18279, 475255, 12356631, 321272407, 8353082583, 217180147159, 5646683826135, 146813779479511, 3817158266467287, 99246114928149463, 2580398988131886039, 11750141470300382167 };

        /// <summary>
        /// Entries past long.MaxValue are dropped. The 64-bit count of letters stays the same
        /// because every long fits below the last kept minimum.
        /// </summary>
        static readonly long[] digitMinsL = digitMins.TakeWhile(ul => ul <= long.MaxValue).Select(i => (long)i).ToArray();

        static readonly uint[] digitMinsUI = digitMins.TakeWhile(ul => ul <= uint.MaxValue).Select(i => (uint)i).ToArray();


        static readonly int[] digitMinsI = digitMins.TakeWhile(ul => ul <= int.MaxValue).Select(i => (int)i).ToArray();


        static readonly ushort[] digitMinsUS = digitMins.TakeWhile(ul => ul <= ushort.MaxValue).Select(i => (ushort)i).ToArray();


        static readonly short[] digitMinsS = digitMins.TakeWhile(ul => ul <= (ulong)short.MaxValue).Select(i => (short)i).ToArray();


        static readonly byte[] digitMinsB = digitMins.TakeWhile(ul => ul <= byte.MaxValue).Select(i => (byte)i).ToArray();


        static readonly sbyte[] digitMinsSB = digitMins.TakeWhile(ul => ul <= (ulong)sbyte.MaxValue).Select(i => (sbyte)i).ToArray();


        public static string ToAlpha(ulong v, bool uppercase)
        {
            char az = (uppercase) ? 'A' : 'a';

            if(v == 0UL)
                return "";

            // Search starts at the longest length, 14 letters, and walks down to the first minimum
            // not above v. Example: 28 gives 27, so 2 letters with remainder 1.
            int digitCount = digitMins.Length - 1;

            // go from the max digit downwards until we reach a value that can be stored in that digit
            for(; (digitCount >= 0); digitCount--)
            {
                ulong dm = digitMins[digitCount];
                if(v >= dm)
                {
                    // Subtracting the minimum gives a plain base-26 offset within that length.
                    // Example: 28 - 27 = 1 gives "AB".
                    v -= dm;
                    break;
                }
            }
            // The loop stops at an index, so one is added to turn it into a letter count.
            digitCount++;

            char[] retBuff = new char[digitCount];
            for(int j = 0; j < digitCount; j++)
            {
                // The least significant letter comes first and is written from the right; leading
                // zeros show as 'A'.
                var i = (uint)(v % 26);
                v /= 26;
                // fill from the last character backwards
                retBuff[digitCount - j - 1] = (char)(az + i);
            }

            return new string(retBuff);
        }

        public static string ToAlpha(long v, bool uppercase)
        {
            char az = uppercase ? 'A' : 'a';
            if(v <= 0L)
                return "";
            int digitCount = digitMinsL.Length - 1;

            // go from the max digit downwards until we reach a value that can be stored in that digit
            for(; (digitCount >= 0); digitCount--)
            {
                long dm = digitMinsL[digitCount];
                if(v >= dm)
                {
                    v -= dm;
                    break;
                }
            }
            digitCount++;

            char[] retBuff = new char[digitCount];
            for(int j = 0; j < digitCount; j++)
            {
                long i;
                v = Math.DivRem(v, 26L, out i);
                // fill from the last character backwards
                retBuff[digitCount - j - 1] = (char)(az + i);
            }

            return new string(retBuff);
        }

        public static string ToAlpha(uint v, bool uppercase)
        {
            char az = uppercase ? 'A' : 'a';

            if(v == 0u)
                return "";

            int digitCount = digitMinsUI.Length - 1;

            // go from the max digit downwards until we reach a value that can be stored in that digit
            for(; (digitCount >= 0); digitCount--)
            {
                uint dm = digitMinsUI[digitCount];
                if(v >= dm)
                {
                    v -= dm;
                    break;
                }
            }
            digitCount++;

            char[] retBuff = new char[digitCount];
            for(int j = 0; j < digitCount; j++)
            {
                var i = (uint)(v % 26);
                v /= 26;
                // fill from the last character backwards
                retBuff[digitCount - j - 1] = (char)(az + i);
            }

            return new string(retBuff);
        }

        public static string ToAlpha(int v, bool uppercase)
        {
            char az = uppercase ? 'A' : 'a';
            if(v <= 0)
                return "";
            int digitCount = digitMinsI.Length - 1;

            // go from the max digit downwards until we reach a value that can be stored in that digit
            for(; (digitCount >= 0); digitCount--)
            {
                int dm = digitMinsI[digitCount];
                if(v >= dm)
                {
                    v -= dm;
                    break;
                }
            }
            digitCount++;

            char[] retBuff = new char[digitCount];
            for(int j = 0; j < digitCount; j++)
            {
                int i;
                v = Math.DivRem(v, 26, out i);
                // fill from the last character backwards
                retBuff[digitCount - j - 1] = (char)(az + i);
            }

            return new string(retBuff);
        }

        public static string ToAlpha(ushort v, bool uppercase)
        {
            char az = uppercase ? 'A' : 'a';
            if(v == 0)
                return "";
            int digitCount = digitMinsUS.Length - 1;

            // go from the max digit downwards until we reach a value that can be stored in that digit
            for(; (digitCount >= 0); digitCount--)
            {
                ushort dm = digitMinsUS[digitCount];
                if(v >= dm)
                {
                    v -= dm;
                    break;
                }
            }
            digitCount++;

            char[] retBuff = new char[digitCount];
            for(int j = 0; j < digitCount; j++)
            {
                var i = (ushort)(v % 26);
                v /= 26;
                // fill from the last character backwards
                retBuff[digitCount - j - 1] = (char)(az + i);
            }

            return new string(retBuff);
        }

        public static string ToAlpha(short v, bool uppercase)
        {
            char az = uppercase ? 'A' : 'a';
            if(v <= 0)
                return "";
            int digitCount = digitMinsS.Length - 1;

            // go from the max digit downwards until we reach a value that can be stored in that digit
            for(; (digitCount >= 0); digitCount--)
            {
                short dm = digitMinsS[digitCount];
                if(v >= dm)
                {
                    v -= dm;
                    break;
                }
            }
            digitCount++;

            char[] retBuff = new char[digitCount];
            for(int j = 0; j < digitCount; j++)
            {
                int i;
                v = (short)Math.DivRem(v, 26, out i);
                // fill from the last character backwards
                retBuff[digitCount - j - 1] = (char)(az + i);
            }

            return new string(retBuff);
        }


        public static string ToAlpha(byte v, bool uppercase)
        {
            char az = uppercase ? 'A' : 'a';
            if(v == 0)
            {
                return "";
            }

            // Values 1 through 26 map to one letter. Adding v - 1 to 'A' makes 1
            // give 'A', like the wider overloads.
            if(v < 27)
            {
                return new string((char)(az + v - 1), 1);
            }
            // Example: 28 - 27 = 1 gives "AB"; the largest byte, 255, becomes 228, giving 'I' and
            // 'U'.
            v -= 27;

            // At most two digits are needed for a byte.
            return new string(new char[] { (char)(az + v / 26), (char)(az + v % 26) });
        }

        public static string ToAlpha(sbyte v, bool uppercase)
        {
            char az = uppercase ? 'A' : 'a';
            if(v <= 0)
            {
                return "";
            }

            if(v < 27)
            {
                return new string((char)(az + v - 1), 1);
            }
            v -= 27;

            return new string(new char[] { (char)(az + v / 26), (char)(az + v % 26) });
        }
    }
}
