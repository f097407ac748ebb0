using System;
using System.Text;

namespace PrivaVia.Utility
{
    /// <summary>
    /// MD5 checksums as Base64 text (24 characters), as stored beside XML content to find equal
    /// content again.
    /// </summary>
    public static class MD5Base64
    {
        public static string CalculateMD5String(string str)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(str)));
        }
    }
}
