namespace PrivaVia.Utility
{
    public static class ExtraMath
    {
        /// <summary>
        /// Modulus-11 check value (0-10) of the digits of nodeId followed by those of version,
        /// weighted 2, 3, ... 7, 2, ... from the rightmost digit.
        /// </summary>
        public static int CalcMod11(long nodeId, short version)
        {
            string digits = nodeId.ToString() + version.ToString();
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                char c = digits[digits.Length - 1 - i];
                if (c >= '0' && c <= '9')
                    sum += (c - '0') * (2 + i % 6);
            }
            return (11 - sum % 11) % 11;
        }

        public static bool CheckMod11(int mod11, long nodeId, short version) => CalcMod11(nodeId, version) == mod11;
    }
}
