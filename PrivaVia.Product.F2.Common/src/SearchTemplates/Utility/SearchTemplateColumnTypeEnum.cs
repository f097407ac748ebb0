/*
 * The five value kinds a search template column can hold.
 */
using System;

namespace PrivaVia.Product.F2.Common.SearchTemplates.Utility
{
    public enum SearchTemplateColumnTypeEnum
    {
        String,
        Bool,
        Int,
        Date,
        Enum
    }
}
