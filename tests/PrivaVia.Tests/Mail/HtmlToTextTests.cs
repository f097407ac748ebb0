/*
 * Converts a small HTML page to text with HtmlToText and checks which breaks, entities and
 * elements survive.
 */
using PrivaVia.HtmlAgilityPack;
using Xunit;

namespace PrivaVia.Tests.Mail
{
    public class HtmlToTextTests
    {
        [Fact]
        public void Html_becomes_text_with_paragraph_and_line_breaks_and_without_script_or_style()
        {
            var text = HtmlToText.ConvertHtml("<html><head><style>p { color: red }</style></head><body><p>Hej &amp; farvel</p>linje<br>to<script>alert(1)</script></body></html>");

            // The paragraph gives two leading line breaks but none after it, so 'farvel' runs
            // straight into 'linje'. br gives one break, &amp; is decoded, and the style and
            // script text are dropped.
            Assert.Equal("\r\n\r\nHej & farvel" + "linje\r\nto", text);
        }
    }
}
