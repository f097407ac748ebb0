/*
 * Mass-case request that adds a list of keywords to the listed cases.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class AddKeywordsArgs : MassCasesBaseArgs
    {
        public List<KeyWord> Keywords { get; set; }
    }
}
