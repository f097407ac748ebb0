/*
 * Context for an AI request: a chat or a dossier, localized through EnumLocalizer.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CAI
{
    [TypeConverter(typeof(EnumLocalizer))]
    public enum AIContextType
    {
        Chat,

        Dossier,
    }
}
