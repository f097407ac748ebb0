/*
 * Holds page-level settings for the generated web pages. ThanksPage starts as a new instance, so
 * it is not null unless set so.
 */
using F2ExtensionGenerator.Base.Specification.Layouts;
using System.CodeDom.Compiler;

namespace F2ExtensionGenerator.Base.Specification
{
    public class WebInformation
    {
        public string PageTitle { get; set; }

        public string PageDescription { get; set; }

        public int? MaxUploadSize { get; set; }

        public ThanksPage ThanksPage { get; set; } = new ThanksPage();
    }
}
