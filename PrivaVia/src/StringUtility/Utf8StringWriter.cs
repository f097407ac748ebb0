/*
 * Makes a StringWriter report UTF-8 instead of its default UTF-16, so writers that read Encoding,
 * such as XmlWriter, declare utf-8.
 */
using System.IO;
using System.Text;

namespace PrivaVia.StringUtility {
    // From https://stackoverflow.com/questions/3093469/how-to-create-xmlwriter-with-encoding-utf-8-without-any-xml-header
    public class Utf8StringWriter : StringWriter {
        public override Encoding Encoding => Encoding.UTF8;
    }
}
