/*
 * Holds helper functions that take their arguments from an ITextMergeParameterProvider.
 */
using System;

namespace PrivaVia.StringUtility
{
    public static class TextMergeExtraFunctions
    {
        /// <summary>
        /// Replaces each "\n" in the first parameter with "&lt;br&gt;", so "a\r\nb" becomes
        /// "a\r&lt;br&gt;b". A null parameter is returned unchanged.
        /// </summary>
        public static string NewlineToHtmlBr(ITextMergeParameterProvider parameters)
        {
            string stringParameter = parameters.GetParameter<string>(0);

            if (stringParameter != null)
                stringParameter = stringParameter.Replace("\n", "<br>");

            return stringParameter;
        }
    }
}
