/*
 * Creates the OR and AND junction operators with caller-supplied translated descriptions and makes
 * OR the default. Retrieve returns the stored instance equal to the operator it is given, so
 * callers get back the translated one.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common
{
    public class SearchArgumentJunctionOperatorList
    {
        public IEnumerable<SearchArgumentJunctionOperator> Operators
        {
            get => OperatorDictionary.Values.AsEnumerable();
        }

        public SearchArgumentJunctionOperator DefaultOperator { get; }

        /// <summary>
        /// Keys and values are the same instances, used only to look up the stored operator through
        /// the operator type's own equality.
        /// </summary>
        private Dictionary<SearchArgumentJunctionOperator, SearchArgumentJunctionOperator> OperatorDictionary { get; }

        public SearchArgumentJunctionOperatorList(string orOperatorDescriptionTranslation, string andOperatorDescriptionTranslation)
        {
            var or = SearchArgumentJunctionOperator.OR(orOperatorDescriptionTranslation);
            var and = SearchArgumentJunctionOperator.AND(andOperatorDescriptionTranslation);

            DefaultOperator = or;
            OperatorDictionary = new Dictionary<SearchArgumentJunctionOperator, SearchArgumentJunctionOperator>() {
                { or, or },
                { and, and },
            };
        }

        /// <summary>
        /// Throws KeyNotFoundException for an operator equal to neither OR nor AND.
        /// </summary>
        public SearchArgumentJunctionOperator Retrieve(SearchArgumentJunctionOperator @operator) =>
            OperatorDictionary[@operator];
    }
}
