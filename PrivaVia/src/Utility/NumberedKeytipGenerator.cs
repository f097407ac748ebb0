/*
 * Produces zero-padded numbers as wide as the element count. For 12 elements the format is "D2",
 * so Next yields "01", "02", and so on, starting at 1 unless a start number is given.
 */
using System;

namespace PrivaVia.Utility
{
    public class NumberedKeytipGenerator
    {
        public NumberedKeytipGenerator(int numberOfElements, int? startNumber = null)
        {
            fmt = string.Format("D{0}", IntLength(numberOfElements));
            i = startNumber ?? 1;
        }

        public string Next()
        {
            return Generate(i++);
        }

        public string Generate(int i)
        {
            return i.ToString(fmt);
        }

        public static int IntLength(int i)
        {
            if (i < 0)
                throw new ArgumentOutOfRangeException("i", i, "i must be greater");
            if (i == 0)
                return 1;
            // For 999, Log10 gives about 2.9996, which truncates to 2, giving 3 digits.
            return (int)Math.Log10(i) + 1;
        }

        string fmt;
        int i;
    }
}
