using System.Text;

namespace PrivaVia.Utility
{
    public static class HexUtility
    {
        /// <summary>
        /// The value of one hex digit ('0'-'9', 'a'-'f', 'A'-'F'), or null for any other character.
        /// </summary>
        public static byte? TryHexToByte(char c)
        {
            if (c >= '0' && c <= '9') return (byte)(c - '0');
            if (c >= 'a' && c <= 'f') return (byte)(c - 'a' + 10);
            if (c >= 'A' && c <= 'F') return (byte)(c - 'A' + 10);
            return null;
        }

        public static string ByteArrayToHex(byte[] data) => ByteArrayToHex(data, 0, data.Length);

        /// <summary>
        /// Two upper-case hex digits per byte of data[offset .. offset + count).
        /// </summary>
        public static string ByteArrayToHex(byte[] data, int offset, int count)
        {
            var sb = new StringBuilder(count * 2);
            for (var i = offset; i < offset + count; i++)
                sb.Append(data[i].ToString("X2"));
            return sb.ToString();
        }
    }
}
