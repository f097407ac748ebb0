/*
 * Builds mouse-over text for a case from its responsible party or its creator. The text is
 * localized through a shared static delegate that the static constructor sets once.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class CaseInfoForMouseOver
    {
        protected static LocalizeFormatDelegate @_;

        public EsdhParty Responsible { get; set; }
        public EsdhParty Creator { get; set; }
        public bool AccessToCase { get; set; }

        static CaseInfoForMouseOver()
        {
            @_ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
        }

        /// <summary>
        /// Responsible takes precedence over Creator. When neither is set the text is empty, and
        /// AccessToCase plays no part in the result.
        /// </summary>
        public override string ToString()
        {
            return
                Responsible != null
                    ? @_("Responsible: {0}#CaseInfoForMouseOver", Responsible.DisplayTitle)
                    : Creator != null
                        ? @_("Created by {0}#CaseInfoForMouseOver", Creator.DisplayTitle)
                        : "";
        }
    }
}
