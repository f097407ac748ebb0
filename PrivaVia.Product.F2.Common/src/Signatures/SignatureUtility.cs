/*
 * CleanSignature returns whatever HtmlTagCleaner.ExtractTagContent yields for the body tag of the
 * given content.
 */
using PrivaVia.Database;
using PrivaVia.StringUtility;

namespace PrivaVia.Product.F2.Common.Signatures
{
    public class SignatureUtility
    {
        public static string CleanSignature(string content)
        {
            return HtmlTagCleaner.ExtractTagContent("body", content);
        }
    }
}
