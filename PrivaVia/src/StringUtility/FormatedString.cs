using System;
using PrivaVia.Utility;

namespace PrivaVia.StringUtility
{
    /// <summary>
    /// A string that tracks if it is localized, and if it is html encoded
    /// </summary>
    [Serializable]
    public class FormatedString
    {
        private string _value;

        private bool _localized;

        private bool _htmlEncoded;

        public bool Localized
        {
            get { return _localized; }
            // Flags are set only by the constructor and stay fixed afterwards.
            private set { _localized = value; }
        }

        public bool HtmlEncoded
        {
            get { return _htmlEncoded; }
            private set { _htmlEncoded = value; }
        }

        protected string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// One shared instance, flagged as already localized and encoded so consumers apply neither
        /// step to it.
        /// </summary>
        public static FormatedString Empty = new FormatedString("", true, true);

        /// <summary>
        /// Constructs default formatedstring
        /// </summary>
        protected FormatedString(string s, bool localized, bool htmlEncoded)
        {
            this.Value = s;
            this.Localized = localized;
            this.HtmlEncoded = htmlEncoded;
        }

        /// <summary>
        /// Returns a string which wasnt localized or formated
        /// </summary>
        public static FormatedString FromRaw(string text)
        {
            return new FormatedString(text, false, false);
        }

        public static FormatedString FromRawFormated(string text, params object[] parameters)
        {
            // Translation and parameter substitution happen once, here; the result is flagged
            // localized but not encoded, so substituted values still need encoding.
            string l = FileLocalizer.Default.Localize(text, parameters);
            return new FormatedString(l, true, false);
        }

        public static FormatedString FromRaw(string text, bool htmlEncoded)
        {
            return new FormatedString(text, false, htmlEncoded);
        }

        /// <summary>
        /// Returns a string which was localized
        /// </summary>
        public static FormatedString FromLocalized(string text)
        {
            return new FormatedString(text, true, false);
        }

        /// <summary>
        /// Return a localized string and specify if it was htmlencoded
        /// </summary>
        public static FormatedString FromLocalized(string text, bool htmlEncoded)
        {
            return new FormatedString(text, true, htmlEncoded);
        }

        public override string ToString()
        {
            // Returns the stored text as is; the flags never trigger translation or encoding, and
            // null input comes back as null.
            return Value;
        }
    }
}
