/*
 * Case search template that carries dossier search arguments built from its template columns.
 */
namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class CaseSearchTemplateDTO : SearchTemplateDTO
    {
        public F2DossierSearchArguments DossierSearchArguments { get; set; }

        /// <summary>
        /// Replaces any existing arguments with empty ones, then attaches freshly built template
        /// arguments that hold one empty condition for each searchable column.
        /// </summary>
        public override void PopulateSpecificDTO()
        {
            DossierSearchArguments = F2DossierSearchArguments.Empty();
            DossierSearchArguments.SearchTemplateSearchArgs = SearchTemplateSearchArgs;
        }

        public CaseSearchTemplateDTO Copy()
        {
            var copy = new CaseSearchTemplateDTO
            {
                Id = Id,
                Title = Title,
                DossierSearchArguments = new F2DossierSearchArguments(DossierSearchArguments)
            };
            // The copy gets a new Columns list, but the column objects in it are shared with the
            // source; the dossier arguments are copied through their copy constructor.
            copy.Columns.AddRange(Columns);
            return copy;
        }
    }
}
