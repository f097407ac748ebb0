/*
 * Finds inline-image references of the form cid:... in src or href attributes and can rewrite them
 * into document-fetch URLs. Both public operations share one pattern. Its named group src holds
 * the whole cid: value and cid holds the part after "cid:".
 */
namespace PrivaVia.Product.F2.Common
{
  using System.Collections.Generic;
  using System.Text.RegularExpressions;

  public class ImageHelper
  {
    /// <summary>
    /// The cid value is matched lazily up to the first whitespace, quote or closing bracket, so
    /// src="cid:logo1" yields cid "logo1".
    /// </summary>
    private const string FindContentIdsPattern = "<[^>]*?(src|href)\\s*=[\\s'\\\"]*?(?<src>cid:(?<cid>.*?))[\\s>'\\\"]";

    public static Regex RegexFindContentIds
    {
      get
      {
        // Each read of this property builds a new Regex.
        return new Regex(FindContentIdsPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
      }
    }

    public static List<string> GetImageContentIds(string html)
    {
      var foundImageIds = new List<string>();
      // Keeps duplicates, in the order they appear.
      MatchCollection mc = RegexFindContentIds.Matches(html);
      foreach (Match m in mc)
      {
        string contentId = m.Groups["cid"].Value;
        foundImageIds.Add(contentId);
      }
      return foundImageIds;
    }

    public static string ConvertContentIdToGetDoc(string html, long nodeId, string callingUrl)
    {
      html = RegexFindContentIds.Replace(html, m => UpdateImageSourceToGetDoc(m, nodeId, callingUrl));
      return html;
    }

    public static string GenerateImageSource(string contentId, long nodeId, string callingUrl)
    {
      // For callingUrl "getdoc.aspx", nodeId 5 and contentId "logo1" the result is
      // "getdoc.aspx?DocumentId=5&CompressionLevel=0&ContentId=logo1".
      return $"{callingUrl}?DocumentId={nodeId}&CompressionLevel=0&ContentId={contentId}";
    }

    private static string UpdateImageSourceToGetDoc(Match m, long nodeId, string callingUrl)
    {
      // Only the cid:... text inside the matched tag is swapped, so the rest of the tag stays as
      // it was.
      var updatedSource = m.Value.Replace(m.Groups["src"].Value, GenerateImageSource(m.Groups["cid"].Value, nodeId, callingUrl));
      return updatedSource;
    }
  }
}
