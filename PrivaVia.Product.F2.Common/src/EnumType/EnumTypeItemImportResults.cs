/*
 * Collects the titles of the items an import moved, created or updated; each list starts out
 * empty.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.EnumType
{
    public class EnumTypeItemImportResults
    {
        public List<string> MovedTitles { get; set; } = new List<string>();
        public List<string> CreatedTitles { get; set; } = new List<string>();
        public List<string> UpdatedTitles { get; set; } = new List<string>();
    }
}
