/*
 * Row mapped to the ExtensionDataSearchableElementConstituent relation, with an auto-incremented
 * Id plus an ExtensionData_id, an Index and a Key/Value pair.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common
{
    [Relation("ExtensionDataSearchableElementConstituent")]
    public class ExtensionDataSearchableElementConstituent
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }
        public long ExtensionData_id { get; set; }
        public int Index { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
