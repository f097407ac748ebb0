/*
 * Bool extension-data condition that contributes nothing to a search: AddCondition returns false
 * and leaves the arguments untouched.
 */
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class BoolExtensionDataSearchDefinition : ExtensionDataSearchDefinitionBase
    {
        // Ex. data not supported yet.
        public override bool AddCondition(F2DossierSearchArguments args, List<EsdhParty> parties)
        {
            return false;
        }
    }
}
