/*
 * Party search template whose PopulateSpecificDTO resets PartySearchArguments to empty ones and
 * attaches the template's arguments, which are built from its searchable columns.
 */
namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class PartySearchTemplateDTO : SearchTemplateDTO
    {
        public EsdhPartySearchArguments PartySearchArguments { get; set; }

        public override void PopulateSpecificDTO()
        {
            PartySearchArguments = EsdhPartySearchArguments.Empty();
            PartySearchArguments.SearchTemplateSearchArgs = SearchTemplateSearchArgs;
        }
    }
}
