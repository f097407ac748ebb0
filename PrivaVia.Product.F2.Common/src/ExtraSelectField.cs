/*
 * A serializable holder for three strings: select-list text, database type name and field name,
 * with no behavior.
 */
using System;

namespace PrivaVia.Product.F2.Common
{
    [Serializable]
    public class ExtraSelectField
    {
        public ExtraSelectField()
        {

        }

        public string SelectListText { get; set; }
        public string DatabaseTypeName { get; set; }
        public string FieldName { get; set; }
    }
}
