/*
 * Submission key stored lower case with hyphens removed and shown upper case in four
 * hyphen-separated groups. Equality and hashing use the stored form, so a key typed either way
 * matches.
 */
using PrivaVia.Utility;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace PrivaVia.F2.SelfService.Common
{
    [Serializable]
    public class SubmissionKey
    {
        private string _key;
        public string Literal
        {
            get { return _key; }
            set { _key = value; }
        }
        /// <summary>
        /// Shared by all instances; NewKey asks it for ten characters.
        /// </summary>
        private static PasswordGenerator SubmissionKeyGenerator = new PasswordGenerator();

        public SubmissionKey() { }
        public SubmissionKey(string key)
        {
            // The key must not be null.
            _key = key.Replace("-", ""). ToLower();
        }

        public static SubmissionKey NewKey()
        {
            return new SubmissionKey(SubmissionKeyGenerator.GetRandomPassword(10));
        }

        public override bool Equals(object obj)
        {
            var other = obj as SubmissionKey;
            if (other == null)
                return false;

            return _key == other._key;
        }

        public override int GetHashCode()
        {
            return _key.GetHashCode();
        }

        public override string ToString()
        {
            return SplitString(_key, 2).ToUpper();
        }

        /// <summary>
        /// Halves the string recursively to the given depth: with depth 2, abcdefghij becomes abcde
        /// and fghij, then ab-cde and fg-hij, shown as AB-CDE-FG-HIJ. Strings under two characters
        /// stay whole.
        /// </summary>
        private string SplitString(string s, int level)
        {
            if (level == 0 || s == null || s.Length < 2)
                return s;

            int mid = s.Length / 2;
            string first = s.Substring(0, mid);
            string second = s.Substring(mid);
            return SplitString(first, level - 1) + "-" + SplitString(second, level - 1);
        }
    }
}
