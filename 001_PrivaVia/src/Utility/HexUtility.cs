namespace PrivaVia.Utility
{
    public static class HexUtility
    {
        /// <summary>
        /// The value of one hex digit (0-9, a-f, A-F); null for any other character.
        /// </summary>
        public static byte? TryHexToByte(char ch)
        {
            if (ch >= '0' && ch <= '9') return (byte)(ch - '0');
            if (ch >= 'a' && ch <= 'f') return (byte)(ch - 'a' + 10);
            if (ch >= 'A' && ch <= 'F') return (byte)(ch - 'A' + 10);
            return null;
        }
    }
}
