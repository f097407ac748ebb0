using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    public static class ApprovalProcessUtility
    {
        /// <summary>
        /// Reads the trust codes of a "FOR XML PATH" result (&lt;row&gt;&lt;trustcode&gt;3&lt;/trustcode&gt;&lt;/row&gt;...).
        /// No xml gives an empty list; values that are not numbers are left out.
        /// </summary>
        public static List<int> GetTrustCodesFromXml(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml)) return new List<int>();

            return XElement.Parse("<root>" + xml + "</root>").Descendants()
                .Where(e => !e.HasElements)
                .Select(e => int.TryParse(e.Value, out int trustCode) ? (int?)trustCode : null)
                .Where(t => t.HasValue)
                .Select(t => t.Value)
                .ToList();
        }
    
        /// <summary>
        /// The template name the client offers for an approval process document with empty content.
        /// </summary>
        public const string BlankApprovalProcessDocumentTitle = "Blank approval process document";
    }
}
