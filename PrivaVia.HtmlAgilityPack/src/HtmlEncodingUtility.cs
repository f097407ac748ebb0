/*
 * Replaces the charset declaration in an HTML string. HtmlUtil.RemoveEncoding strips the old
 * declaration, then the string is reparsed and a meta charset element is added as the first child
 * of head.
 */
using System.Text;

using PrivaVia.Utility;

namespace PrivaVia.HtmlAgilityPack
{
	public static class HtmlEncodingUtility
	{
    /// <summary>
    /// Removes an existing encoding from html and replaces it with provided encoding.
    /// </summary>
    /// <param name="html"></param>
    /// <param name="encoding"></param>
    /// <returns>html with provided encoding set</returns>
    public static string SetEncodingInHtml(string html, Encoding encoding)
    {
      if (string.IsNullOrEmpty(html))
        return html;

      return InsertCharsetInHtml(HtmlUtil.RemoveEncoding(html), encoding);
    }

    private static string InsertCharsetInHtml(string html, Encoding encoding)
    {
      var htmlDocument = html.ToHtmlDocument();

      var htmlNode = htmlDocument.DocumentNode.SelectSingleNode("//html");

      // Without an html element, the string comes back with the old encoding removed and no new
      // one added.
      if (htmlNode == null)
        return html;

      // The leading // makes this search the whole document, not just the nodes under htmlNode.
      var headNode = htmlNode.SelectSingleNode("//head");

      if (headNode == null)
      {
        headNode = htmlDocument.CreateElement("head");
        htmlNode.PrependChild(headNode);
      }

      var metaNode = htmlDocument.CreateElement("meta");
      headNode.PrependChild(metaNode);

      metaNode.SetAttributeValue("charset", encoding.WebName);

      return htmlDocument.DocumentNode.OuterHtml;
    }
	}
}
