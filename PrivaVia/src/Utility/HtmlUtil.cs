using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using PrivaVia.StringUtility;
using PrivaVia.Functional;

namespace PrivaVia.Utility
{
    public static class HtmlTags
    {
        public static string Html { get { return "html"; } }
        public static string Head { get { return "head"; } }
        public static string Body { get { return "body"; } }
    }

    public class HtmlUtil
    {
        //These regex could also match files that are written in XML as these contain similarly formatted meta-headers
        private const string RegexMetaEquivCharsetA =
            @"Content-Type[^<>]*?charset\s*=\s*(?<charset>[^\""'>]*)";
        private const string RegexMetaEquivCharsetB =
            @"charset\s*=\s*(?<charset>[^\""'>]*)[^<>]*?Content-Type";
        /// <summary>
        /// Matches a whole meta tag in which Content-Type and charset appear in either order;
        /// [^&lt;&gt;] keeps the match inside a single tag, so the entire tag is what gets removed.
        /// </summary>
        private const string RegexMetaEquivCharset = @"<meta\s[^<>]*?(" + RegexMetaEquivCharsetA + @"|" + RegexMetaEquivCharsetB + @")[^<>]*?>";

        // This Regex matches the tag required for encoding in HTML5
        public const string  RegexHtml5Charset = @"<meta\s+?charset\s*=\s*(\""|')?(?<charset>[^\""'>]*).*?>";
        /// <summary>
        /// The contentType group spans the complete tag in either form, legacy http-equiv or HTML5
        /// meta charset, and RemoveEncoding removes exactly that text.
        /// </summary>
        public const string  RegexCharsetMatch =  @"(?<contentType>" + RegexMetaEquivCharset + @"|" + RegexHtml5Charset + @")";

        /// <summary>
        /// Unlike the RemoveEncoding overloads, this wraps null or empty input into an empty
        /// html/head/body skeleton instead of returning it unchanged.
        /// </summary>
        public static string FixHtml(string html, bool isHtml)
        {
            return FixAndInsertIntoBodyHtml(html, isHtml, null, null, null);
        }

        public static string FixHtmlAndRemoveEncoding(string html, bool isHtml)
        {
            if (string.IsNullOrEmpty(html)) return html;
            string strippedHtml = RemoveEncoding(html);
            return FixAndInsertIntoBodyHtml(strippedHtml, isHtml, null, null, null);
        }

        public static string FixHtmlAndAddHtmlPrefix(string html, bool isHtml, string prefixHtml)
        {
            return FixAndInsertIntoBodyHtml(html, isHtml, prefixHtml, null, null);
        }

        public static string FixHtmlAndAddHtmlPrefix(string html, bool isHtml, string prefixHtml, string postFixHead)
        {
            return FixAndInsertIntoBodyHtml(html, isHtml, prefixHtml, postFixHead, null);
        }

        public static string FixHtmlAndAddHtmlPrefix(string html, bool isHtml, string prefixHtml, string postFixHead, Encoding enc)
        {
            // The existing declaration is stripped first so that, when enc is given, the head
            // holds only the newly inserted charset meta.
            string strippedHtml = RemoveEncoding(html);
            return FixAndInsertIntoBodyHtml(strippedHtml, isHtml, prefixHtml, postFixHead, enc);
        }
        /// <summary>
        /// Fix the inline css in email message
        /// Take any global CSS styles and moves them into the head of the document instead.
        /// <style>
        ///   p { color: red; }
        /// </style>
        /// </summary>
        /// <param name="html"></param>
        /// <param name="isHtml"></param>
        /// <returns></returns>
        private static string FixAndInsertIntoBodyHtml(string html, bool isHtml, string prefixHtml, string postFixHead, Encoding enc)
        {
            string htmlText = html ?? "";
            string res;
            Regex html_r = null;
            
            MatchCollection html_m = null;

            // Plain text is escaped and converted first so every later step sees markup; the text
            // then ends up as the body content.
            if (!isHtml) htmlText = ConvertTextToHtml(htmlText);

            // Extract <html> attributes
            string htmlAttributes = "";
            html_r = new Regex(@"<html\s*(?<htmlAttributes>[^>]*?)>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            html_m = html_r.Matches(htmlText);
            // Attributes are carried over only when exactly one html tag exists; with none or
            // several the output opens with "<html >".
            if (html_m.Count == 1) htmlAttributes += html_m[0].Groups["htmlAttributes"].Value;

            // Move <style> out of a body
            string bodyStyle = "";
            // The lookbehind limits this pass to style blocks that follow a body tag. Replace
            // removes every identical copy of a block, not only the matched one.
            html_r = new Regex(@"(?<=<body[^<]*>.*?)(?<style><style[^<]*>.*?</style>)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            html_m = html_r.Matches(htmlText);
            foreach (Match match in html_m)
            {
                string currBodyStyle = match.Groups["style"].Value;
                htmlText = htmlText.Replace(currBodyStyle, "");
                bodyStyle += currBodyStyle;
            }

            // Insert <style> into head if existed or create new head and insert style. All attributes of <head> are deleted
            string strHead;
            html_r = new Regex(@"(<head[^<]*>)(?<head>(.*?))(</head>)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            html_m = html_r.Matches(htmlText);

            // Any attributes of the original head tag are dropped. When enc is given, the charset
            // meta comes first in the new head.
            strHead = "<head>";

            if (enc != null)
            {
                strHead += String.Format(
                    "<meta http-equiv=\"Content-Type\" content=\"text/html; charset={0}\" />",
                    enc.WebName);
            }
            
            if (html_m.Count == 1)
            {
                string content = html_m[0].Groups["head"].Value;
                if (!string.IsNullOrWhiteSpace(content))
                {
                    // The head's inner text is cut out of the document, leaving empty head tags
                    // behind, and is moved into the new head. A head with only whitespace is left
                    // in place.
                    htmlText = htmlText.Replace(content, "");
                    strHead += content;
                }
            }

            // Head order is original head content, then styles from the body, then any remaining
            // styles, then postFixHead.
            strHead += bodyStyle;

            bodyStyle = "";
            // This second pass catches style blocks the lookbehind missed, such as those before
            // the body tag or in input with no body tag.
            html_r = new Regex(@"(?<style><style[^<]*>.*?</style>)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            html_m = html_r.Matches(htmlText);
            foreach (Match match in html_m)
            {
                string currBodyStyle = match.Groups["style"].Value;
                htmlText = htmlText.Replace(currBodyStyle, "");
                bodyStyle += currBodyStyle;
            }

            strHead += bodyStyle;
            strHead += postFixHead;
            
            strHead += "</head>";

            // Extract <body> attributes
            string bodyAttributes = "";
            html_r = new Regex(@"<body\s*(?<bodyAttributes>[^>]*?)>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            html_m = html_r.Matches(htmlText);
            // Body attributes survive only when exactly one body tag exists.
            if (html_m.Count == 1) bodyAttributes += html_m[0].Groups["bodyAttributes"].Value;

            string strContent1 = "";

            if (!string.IsNullOrEmpty(prefixHtml))
                strContent1 = prefixHtml;

            // The prefix goes at the very start of the body content, before the extracted body
            // text.
            string strContent2 = strContent1 + GetBodyHtml(htmlText);


            // The output always has exactly one html, head and body element, whatever the input
            // had.
            res = string.Format("<html {0}>\r\n{1}<body {2}>{3}\r\n</body>\r\n</html>",
                htmlAttributes, strHead, bodyAttributes, strContent2);
            
            return res;
        }

        /// <summary>
        /// Returns the inner text of the body when exactly one body element matches; otherwise the
        /// whole input comes back unchanged, including any html or head tags.
        /// </summary>
        public static string GetBodyHtml(string html)
        {
            Regex html_r = new Regex(@"(<body[^<]*>)(?<body>(.*?))(</body>)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            MatchCollection html_m = html_r.Matches(html);
            if (html_m.Count == 1)
            {
                return html_m[0].Groups["body"].Value;
            }
            else
            {
                return html;
            }
        }

        /// <summary>
        /// Injects the base attribute into a HTML header if there is one already,
        /// or creates the outer html element and injects it there if not.
        /// Mainly used to indicate the filepath from where resource files like css, js, png etc.
        /// comes from. The index-file (this) may be somewhere out in the filesystem.
        /// </summary>
        /// <param name="html"></param>
        /// <param name="baseUrl"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <returns>a string in the same format as html with the base tag added.</returns>
        public static string InjectBaseAttribute(string html, string baseUrl)
        {

            if (html == null)
                throw new ArgumentNullException("html");

            if (baseUrl == null)
                throw new ArgumentNullException("baseUrl");

            // Before we start anything else, let's check that the base url
            // at least is a non-zero-length string, otherwise we will end up
            // in all kinds of trouble.
            if (baseUrl == "")
                throw new ArgumentException("Must contain a valid url", "baseUrl");


            // Make sure the url ends with a trailing slash
            if (baseUrl[baseUrl.Length - 1] != '/')
                baseUrl += "/";

            // TAG_START reads "<!" declarations and comments, TAG_END reads a tag name, TAG_IGNORE
            // skips attributes, the TEXT_SINGLE and TEXT_DOUBLE states skip quoted values so a '>'
            // inside quotes does not end the tag, and TAG_TEXT acts on the finished name.
            const int STATE_CHARACTER_DATA = 0;
            const int STATE_TAG_START = 1;
            const int STATE_TAG_COMMENT = 2;
            const int STATE_TAG_IGNORE = 3;
            const int STATE_TAG_TEXT = 4;
            const int STATE_TAG_TEXT_SINGLE = 5;
            const int STATE_TAG_TEXT_DOUBLE = 6;
            const int STATE_TAG_END = 7;

            // The code is a state machine that flips back and forth
            // between different states. The enclosing loop processes
            // a single character on each iteration

            int state = STATE_CHARACTER_DATA;   // Start in character data
            int affix = -1;
            int indexHead = -1;
            int indexHtml = -1;
            int indexDoctype = -1;
            int indexBody = -1;
            bool exitNow = false;
            var sb = new StringBuilder();

            // The loop runs to i == html.Length so the '\0' sentinel still finishes a tag that
            // closes at the very end. It stops at the first body tag, or at a closing head after a
            // head was seen.
            for (int i = 0; i <= html.Length && !exitNow && indexBody == -1; i++)
            {
                char ch = i < html.Length ? html[i] : '\0';
                char nextChar = i < (html.Length - 1) ? html[i + 1] : '\0';

                switch (state)
                {
                    case STATE_CHARACTER_DATA:
                        // The i++ skips the '!' so the declaration text starts right after it.
                        if (ch == '<' && nextChar == '!')
                        {
                            state = STATE_TAG_START;
                            i++;
                        }
                        else if (ch == '<')
                        {
                            state = STATE_TAG_END;
                            affix = i;
                        }
                        break;

                    case STATE_TAG_START:
                        if (ch == '-' && nextChar == '-')
                        {
                            state = STATE_TAG_COMMENT;
                            i++;
                        }
                        else if (ch == '>')
                        {
                            // indexDoctype holds the index of the declaration's '>', so a new html
                            // element goes right after it.
                            if (sb.ToString().TrimStart().Equals("doctype", StringComparison.OrdinalIgnoreCase))
                                indexDoctype = i;
                            sb.Clear();
                            state = STATE_CHARACTER_DATA;
                        }
                        else
                            sb.Append(ch);
                        break;

                    case STATE_TAG_COMMENT:
                        // After the closing "--" the machine waits in TAG_START for the '>' that
                        // ends the comment.
                        if (ch == '-' && nextChar == '-')
                        {
                            state = STATE_TAG_START;
                            i++;
                        }
                        break;

                    case STATE_TAG_END:
                        if (ch == '>')
                        {
                            state = STATE_TAG_TEXT;
                        }
                        else if (char.IsWhiteSpace(ch))
                        {
                            state = STATE_TAG_IGNORE;
                        }
                        else
                            sb.Append(ch);
                        break;

                    case STATE_TAG_IGNORE:
                        if (ch == '\'')
                        {
                            state = STATE_TAG_TEXT_SINGLE;
                        }
                        else if (ch == '\"')
                        {
                            state = STATE_TAG_TEXT_DOUBLE;
                        }
                        else if (ch == '>')
                        {
                            state = STATE_TAG_TEXT;
                        }
                        break;

                    case STATE_TAG_TEXT_SINGLE:
                        if (ch == '\'')
                        {
                            state = STATE_TAG_IGNORE;
                        }
                        break;

                    case STATE_TAG_TEXT_DOUBLE:
                        if (ch == '\"')
                        {
                            state = STATE_TAG_IGNORE;
                        }
                        break;

                    // This state runs on the character after '>', so i - 1 is the index of '>'.
                    // Example: in "<head>x" the '>' is at 5, indexHead becomes 5 and the base tag
                    // is inserted at 6.
                    case STATE_TAG_TEXT:
                        var tag = sb.ToString();
                        // Only the first html and head tags are recorded; a base tag seen before
                        // the scan stops leaves the input unchanged.
                        if (indexHtml == -1 && tag.Equals("html", StringComparison.OrdinalIgnoreCase))
                        {
                            indexHtml = i - 1;
                        }
                        else if (indexHead == -1 && tag.Equals("head", StringComparison.OrdinalIgnoreCase))
                        {
                            indexHead = i - 1;
                        }
                        else if (tag.Equals("base", StringComparison.OrdinalIgnoreCase))
                        {
                            // Base encountered -> kill iteration loop and return html as-is.
                            return html;
                        }
                        else if (tag.Equals("body", StringComparison.OrdinalIgnoreCase))
                        {
                            indexBody = i - 1;
                        }
                        else if (indexHead >= 0 && tag.Equals("/head", StringComparison.OrdinalIgnoreCase))
                        {
                            exitNow = true;
                        }
                        sb.Clear();
                        state = STATE_CHARACTER_DATA;
                        // Read the current character again as character data
                        i--;
                        break;
                }
            }

            // The URL is HTML-encoded because it is placed inside a double-quoted attribute.
            string baseTag = string.Format("<base href=\"{0}\">", WebUtility.HtmlEncode(baseUrl));
            if (indexHead != -1)
            {
                // Inject base tag at the end of head's start tag
                return html.Substring(0, indexHead + 1) + baseTag + html.Substring(indexHead + 1);
            }
            else
            {
                // Else, inject it all....
                string injectHead = "<head>";
                string injectHeadEnd = "</head>";
                string injectTail = "";
                int injectFrom;

                // An existing html tag gets a new head right after it. Otherwise a new html
                // element starts after the doctype, or at index 0.
                if (indexHtml != -1)
                {
                    injectFrom = indexHtml + 1;
                }
                else
                {
                    if (indexDoctype != -1)
                        injectFrom = indexDoctype + 1;
                    else
                        injectFrom = 0;

                    injectHead = "<html><head>";
                    injectTail = "</html>";
                }

                if (indexBody == -1)
                {
                    injectHeadEnd += "<body>";
                    injectTail = "</body>" + injectTail;
                }
                return html.Substring(0, injectFrom) +
                        injectHead + baseTag + injectHeadEnd +
                        html.Substring(injectFrom) + injectTail;
            }
        }

        /// <summary>
        /// Replaces the contents of the first body that appears in the template with the given content.
        /// Does not replace the body tags themselves and does not take any attributes in the body tag
        /// into account.
        /// </summary>
        /// <param name="template">The html which is to have it's body-content replaced</param>
        /// <param name="content">the string which is to replace the contents of the tempalte's body</param>
        /// <returns></returns>
        public static String InsertHtmlBodyContent(String template, String content)
        {
            // The lazy .*? makes the first closing body tag end the content.
            Match match = Regex.Match(template, @"(?<bodystart>\<body.*?\>)(?<bodycontent>.*?)(?<bodyend></body\>)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (match.Groups.Count < 4)
                return template;
            Group bodyStart = match.Groups["bodystart"];
            Group bodyContent = match.Groups["bodycontent"];
            Group bodyEnd = match.Groups["bodyend"];
            // Replace substitutes every identical copy of the matched body block, not only the
            // first.
            return template.Replace(String.Format("{0}{1}{2}", bodyStart, bodyContent, bodyEnd), String.Format("{0}{1}{2}", bodyStart, content, bodyEnd ));
        }

        /// <summary>
        /// Removes the old explicit encoding from a html string if it exists.
        /// </summary>
        /// <param name="html"></param>
        /// <returns>the html string with the old text-encoding information removed</returns>
        public static string RemoveEncoding(string html)
        {
            if (String.IsNullOrEmpty(html))
                return html;
            String newHtml = new String(html.ToCharArray());
            var re = new Regex(RegexCharsetMatch, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match foundMatch = re.Match(newHtml);

            // The remove function removes all traces of the encoding contenttype
            // where in the html. If there was no enconding it is simply taken out
            // as an empty string

            if (foundMatch.Groups["contentType"].Success)
            {
                // Only the first declaration found is matched, but every identical copy of its
                // text is removed.
                newHtml = newHtml.Replace(foundMatch.Groups["contentType"].Value, "");
            }
            return newHtml;
        }

        /// <summary>
        /// Overloaded version of FixHtml that inserts a &lt;meta Content-Type charset&gt; tag into the head
        /// </summary>
        /// <param name="html"></param>
        /// <param name="isHtml"></param>
        /// <param name="enc"></param>
        /// <returns></returns>
        public static string FixHtmlAndInsertEncoding(string html, bool isHtml, Encoding enc)
        {
            if (String.IsNullOrEmpty(html))
                return html;
            String strippedHtml = RemoveEncoding(html);
            return FixAndInsertIntoBodyHtml(strippedHtml, isHtml, null, null, enc);
        }

        /// <summary>
        /// Html-encodes a string, and then encodes all non-Ascii characters as Unicode numeric character references.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string HtmlEscapeAndEncodeNonAsciiCharacters(string value)
        {
            // HtmlEncode runs first so the '&' of the numeric references added afterwards is not
            // escaped again.
            return EncodeNonAsciiCharacters(WebUtility.HtmlEncode(value));
        }

        /// <summary>
        /// A new array is returned on each call, so callers cannot alter a shared instance.
        /// </summary>
        public static IEnumerable<string> SupportedHtmlExtensions { get { return new[] { ".html", ".htm" }; } }


        /// <summary>
        /// Encodes any non-ascii characters (0-127) as Unicode numeric character references.
        /// </summary>
        /// <remarks>
        /// We have to roll our own encoder for HTML encoding since <see cref="WebUtility.HtmlEncode"/>
        /// encodes all non-Latin-1 characters as named character references, which is not supported
        /// by all e-mail readers.
        /// 
        /// We could have used <see cref="System.Text.Encoding.ASCII"/> to get all non-ASCII characters encoded
        /// as numeric character references, but we also need the surrogate pairs handling, which is why
        /// we have to walk the source code ourselves.
        /// </remarks>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string EncodeNonAsciiCharacters(string value)
        {
            // The capacity is only an estimate, because each escaped character grows to eight or
            // more characters.
            var sb = new StringBuilder((int)(value.Length * 1.1));
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];

                // Code units 0 to 126 pass through unchanged; 127 and above are escaped.
                if (c < 127)
                {
                    sb.Append(c);
                }
                else
                {
                    // http://en.wikipedia.org/wiki/UTF-16/UCS-2

                    int unicode;
                    char lowSurrogate;

                    // This is a surrogate pair
                    if (i < value.Length - 1 && Char.IsSurrogatePair(c, lowSurrogate = value[i + 1]))
                    {
                        unicode = Char.ConvertToUtf32(c, lowSurrogate);

                        // Skip the low surrogate
                        i++;
                    }
                    else
                    {
                        unicode = c;
                    }

                    // X4 pads to at least four hex digits. Example: 'é' (0xE9) becomes "&#x00E9;",
                    // and U+1F600 becomes "&#x1F600;".
                    sb.AppendFormat(CultureInfo.InvariantCulture, "&#x{0:X4};", unicode);
                }
            }

            return sb.ToString();
        }

        public static string ConvertTextToHtml(string text)
        {
            // The text is escaped before conversion so that '<' and '&' in it show up literally.
            return HtmlTagCleaner.ConvertText2HTML(WebUtility.HtmlEncode(text));
        }
    }
}
