/*
 * Builds an HTML block that sums up a mail's To, Cc, From, Subject, Sent and attachments, and can
 * insert it into an HTML body. InsertHeaderIntoBodyTag checks for a body tag, asks
 * BuildHeaderTable for the block and passes both to HtmlUtil.FixHtmlAndAddHtmlPrefix.
 * BuildHeaderTable reads every value from an IHtmlMailHeaderMetadata and localizes each label
 * through the shared _ delegate before HTML-encoding it.
 */
namespace PrivaVia.Product.F2.Common
{
  using System.Linq;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Web;

  using PrivaVia.StringUtility;
  using PrivaVia.Utility;

  public class HtmlMailHeader
  {
    /// <summary>
    /// The shared localizer is named _ so that labels read as _("To:"). Every label goes through it
    /// and is then HTML-encoded.
    /// </summary>
    private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

    public static string InsertHeaderIntoBodyTag(string htmlContent, IHtmlMailHeaderMetadata metadata)
    {
      // Behaves like the three-argument overload with no postfixHead.
      return InsertHeaderIntoBodyTag(htmlContent, null, metadata);
    }

    public static string InsertHeaderIntoBodyTag(string htmlContent, string postfixHead, IHtmlMailHeaderMetadata metadata)
    {
      // Matches an opening body tag with any attributes, ignoring case. When the HTML has no such
      // tag, it is returned unchanged and no header is added.
      Match match = Regex.Match(htmlContent, @"<body[^>]*>", RegexOptions.IgnoreCase);
      if (match.Success)
      {
        // This path always asks for the attachment row.
        string headerTable = BuildHeaderTable(metadata, true);
        htmlContent = HtmlUtil.FixHtmlAndAddHtmlPrefix(htmlContent, true, headerTable, postfixHead);
      }
      return htmlContent;
    }

    public static string BuildHeaderTable(IHtmlMailHeaderMetadata metadata, bool addAttachemtsMetadata)
    {
      const string baseStyle = @"style=""FONT-FAMILY: Arial; FONT-SIZE: 10pt; VERTICAL-ALIGN: top; border: none; padding: 0px""";
      const string baseStyle2 = @"style=""FONT-FAMILY: Arial; FONT-SIZE: 10pt; VERTICAL-ALIGN: top; FONT-WEIGHT: bold; border: none; padding: 0px 5px 0px 0px;""";

      var fromName = metadata.FromName;
      var fromAdress = metadata.From;

      // The on-behalf-of name and address are used only when the direct value is null or empty.
      // The two fallbacks are independent of each other.
      if (string.IsNullOrEmpty(fromName)) fromName = metadata.SentOnBehalfOfName;
      if (string.IsNullOrEmpty(fromAdress)) fromAdress = metadata.SentOnBehalfOfEmailAddress;

      // Cc is HTML-encoded once here, so the Cc row below appends it without encoding it again.
      string ccs = HttpUtility.HtmlEncode(Utility.Join(", ", metadata.Cc));

      string attaches = "";
      // Attachments is enumerated twice, once to count and once to join. With no attachments the
      // row is skipped even when the caller asks for it.
      bool filesAttached = metadata.Attachments.Count() > 0;
      foreach (string file in metadata.Attachments)
      {
        // Each name is followed by ";  ". For example, "a.pdf" and "b.doc" give "a.pdf;  b.doc;
        // ", trailing separator included.
        attaches = attaches + file + ";  ";
      }

      string htmlMessageAttachments = "";
      if (filesAttached)
      {
        htmlMessageAttachments = $@"
        <tr>
          <td {baseStyle2}>{HttpUtility.HtmlEncode(_("Attachments"))}:</td>
          <td {baseStyle}>{HttpUtility.HtmlEncode(attaches)}</td>
        </tr>";
      }

      string htmlMessageCc = null;
      // The Cc row is written only when the joined Cc list is non-empty.
      if (!string.IsNullOrEmpty(ccs))
      {
        htmlMessageCc = $@"
        <tr>
          <td {baseStyle2}>{HttpUtility.HtmlEncode(_("Cc:"))}</td>
          <td {baseStyle}>{ccs}</td>
        </tr>";
      }

      StringBuilder htmlMessage = new StringBuilder();
      htmlMessage.Append(@"<div style=""margin-top: 1em; padding-top: 1em; border-top: 1px solid #999;"">");
      htmlMessage.Append(@"<table style=""border-collapse: collapse; margin: 0px;"">");

      htmlMessage.Append("<tr>");
      htmlMessage.AppendFormat(@"<td {0}>{1}</td>", baseStyle2, HttpUtility.HtmlEncode(_("To:")));
      htmlMessage.AppendFormat(@"<td {0}>{1}</td>", baseStyle, HttpUtility.HtmlEncode(Utility.Join(", ", metadata.To)));
      htmlMessage.Append("</tr>");

      if (!string.IsNullOrEmpty(htmlMessageCc))
      {
        htmlMessage.Append(htmlMessageCc);
      }

      htmlMessage.Append("<tr>");
      htmlMessage.AppendFormat(@"<td {0}>{1}</td>", baseStyle2, HttpUtility.HtmlEncode(_("From:")));
      // Shows "name (address)". When the address is still null after the fallback, the localized
      // "No sender" fills the brackets.
      htmlMessage.AppendFormat(@"<td {0}>{1} ({2})</td>", baseStyle, HttpUtility.HtmlEncode(fromName), fromAdress == null ? HttpUtility.HtmlEncode(_("No sender")) : HttpUtility.HtmlEncode(fromAdress));
      htmlMessage.Append("</tr>");

      htmlMessage.Append("<tr>");
      htmlMessage.AppendFormat(@"<td {0}>{1}</td>", baseStyle2, HttpUtility.HtmlEncode(_("PDFMailHeader#Subject:")));
      htmlMessage.AppendFormat(@"<td {0}>{1}</td>", baseStyle, HttpUtility.HtmlEncode(metadata.Subject));
      htmlMessage.Append("</tr>");

      // Uses ordinal string equality. The extra row appears only when the current subject differs
      // from the original one.
      if (metadata.Subject != metadata.OriginalSubject)
      {
        htmlMessage.Append("<tr>");
        htmlMessage.AppendFormat(@"<td {0}><nobr><span style=""white-space: nowrap;"">{1}</span></nobr></td>", baseStyle2, HttpUtility.HtmlEncode(_("Original subject:")));
        htmlMessage.AppendFormat(@"<td {0}>{1}</td>", baseStyle, HttpUtility.HtmlEncode(metadata.OriginalSubject));
        htmlMessage.Append("</tr>");
      }

      htmlMessage.Append("<tr>");
      // The Sent row is always written, and without a Sent value both cells stay empty. The date
      // uses the "g" pattern of the current culture.
      htmlMessage.AppendFormat(@"<td {0}>{1}</td>", baseStyle2, metadata.Sent.HasValue ? HttpUtility.HtmlEncode(_("Sent:")) : null);
      htmlMessage.AppendFormat(@"<td {0}>{1:f}</td>", baseStyle, metadata.Sent.HasValue ? HttpUtility.HtmlEncode(metadata.Sent.Value.ToString("g")) : null);
      htmlMessage.Append("</tr>");

      // The attachment row needs both the caller's flag and at least one attachment.
      if (addAttachemtsMetadata & filesAttached)
        htmlMessage.Append(htmlMessageAttachments);

      htmlMessage.Append(@"</table>");

      htmlMessage.Append("</div>");
      htmlMessage.Append("<br />");
      return htmlMessage.ToString();
    }
  }
}
