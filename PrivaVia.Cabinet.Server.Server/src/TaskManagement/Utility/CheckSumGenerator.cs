/*
 * Builds a checksum in two stages. Each added text goes onto a running string, by default as the
 * Base64 hash of that text under an optional title, and GenerateHash then hashes the whole string
 * again with the same algorithm. Calls chain, and their order changes the result.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Utility
{
    public class CheckSumGenerator
    {
        public HashAlgorithm HashAlgorithm { get; protected set; }
        private StringBuilder RunningHash { get; set; } = new StringBuilder();
        public CheckSumGenerator(HashAlgorithm hashAlgorithm, string name)
        {
            HashAlgorithm = hashAlgorithm;
            if (name != null)
                RunningHash.Append(name + "::");
        }

        /// <summary>
        /// Null text is skipped, title included. For example, name "n", title "a" and text "x" with
        /// hashText false give the running string "n::a:x;".
        /// </summary>
        public CheckSumGenerator AddToRunningHash(string text, string title = null, bool hashText = true) 
        {
            if (text == null)
                return this;

            if(title != null)
            {
                RunningHash.Append(title);
                RunningHash.Append(":");
            }
            RunningHash.Append(hashText ? ConvertHash(text) : text);
            RunningHash.Append(";");

            return this;
        }

        public string GenerateHash()
        {
            return ConvertHash(RunningHash.ToString());
        }

        private string ConvertHash(string text)
        {
            return Convert.ToBase64String(HashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }
    }
}
