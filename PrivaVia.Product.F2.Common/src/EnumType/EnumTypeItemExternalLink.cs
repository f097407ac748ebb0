/*
 * Database row that links an enum type item, by EnumTypeItemId, to a titled URL; EnumTypeItemInfo
 * exposes these rows as ExternalLinks.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.EnumType
{
    [Relation("EnumTypeItemExternalLinks")]
    public class EnumTypeItemExternalLink
    {        
        [Mapping(Field.PrimaryKey)]
        public long Id { get; set; }    
        public int EnumTypeItemId { get; set; }
        public string LinkTitle { get; set; }
        public string Url { get; set; }
    }
}
