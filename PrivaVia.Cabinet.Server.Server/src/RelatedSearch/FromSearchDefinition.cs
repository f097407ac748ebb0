/*
 * Points a party search at the From list of the dossier search arguments. setTypesSearch is empty,
 * so this condition sets no document type filter.
 */
using System.Collections.Generic;
using PrivaVia.F2;
using PrivaVia.F2.UIRules;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public class FromSearchDefinition : PartySearchBaseDefinition
    {
        public override List<F2DossierSearchArguments.PersonOrUnit> searchConditionList(F2DossierSearchArguments args)
        {
            return args.From;
        }

        public override void setTypesSearch(F2DossierSearchArguments args, BaseDocumentTypesSearch typesSearch)
        {
        }
    }
}
