using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EnumType;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// The dossier flags: the items of the DossierFlag enum type, inactive ones included, so that
    /// a flag already set on a dossier can still be shown.
    /// </summary>
    public class DossierFlagHandler
    {
        public List<EnumTypeItem> GetAllFlags()
        {
            var args = new EnumSearchArguments { TypeId = EnumTypeConstants.DossierFlagTypeId, Active = EnumSearchArguments.ActiveType.All };
            return new EnumTypeItemsHandler().Search(args, -1);
        }
    }
}
