using System;
using System.Globalization;
using System.Reflection;

namespace PrivaVia.StringUtility
{
    public class UnicodeUtility
    {
        /// <summary>
        /// Starts as a stub that binds the non-public framework method on first call and then
        /// replaces itself.
        /// </summary>
        private static Func<string, int, BidiCategory> getBidiCategoryFunc = GetBidiCategoryStub;

        private static BidiCategory GetBidiCategoryStub(string s, int index)
        {
            // Get a reference to the internal static method:
            Type type = typeof(CharUnicodeInfo);
            BindingFlags flags = BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod;
            // Relies on a non-public member of CharUnicodeInfo; if it is absent, method is null
            // and the first call throws.
            MethodInfo method = type.GetMethod("GetBidiCategory", flags);

            // The framework's enum is not public, so its value is carried over by name:
            Func<string, int, BidiCategory> func = (str, i) => (BidiCategory)Enum.Parse(typeof(BidiCategory), method.Invoke(null, new object[] { str, i }).ToString());
            // Cache the factory delegate for future invocations
            getBidiCategoryFunc = func;
            return func(s, index);
        }

        public static BidiCategory GetBidiCategory(string s, int index)
        {
            return getBidiCategoryFunc(s, index);
        }

        /// <summary>
        /// Converts the code point to a string first so supplementary characters are handled as a
        /// surrogate pair.
        /// </summary>
        public static BidiCategory GetBidiCategory(int codepoint) => getBidiCategoryFunc(char.ConvertFromUtf32(codepoint), 0);
    }
}
