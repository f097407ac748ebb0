/*
 * Pairs a unit party with its saved searches. The constructor starts Searches as an empty list,
 * which SavedSearchCollection's pruning iterates without a null check. Unit starts null, and the
 * Searches setter accepts any value.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
    public class UnitSearches
    {
        private EsdhParty _unit;
        private List<SavedSearch> _searches;

        public EsdhParty Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                _unit = value;
            }
        }
        public List<SavedSearch> Searches
        {
            get
            {
                return _searches;
            }
            set
            {
                _searches = value;
            }
        }

        public UnitSearches()
        {
            _searches = new List<SavedSearch>();
        }
    }
}
