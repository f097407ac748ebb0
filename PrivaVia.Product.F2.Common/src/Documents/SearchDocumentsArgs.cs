/*
 * Pairs dossier search arguments with a result cap. The empty constructor leaves the arguments
 * null and the cap at zero.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
    public class SearchDocumentsArgs
    {
        public F2DossierSearchArguments DossierSearchArguments { get; set; }
        public int MaxResults { get; set; }
        public SearchDocumentsArgs()
        {
        }
        public SearchDocumentsArgs(F2DossierSearchArguments dossierSearchArguments, int maxResults)
        {
            DossierSearchArguments = dossierSearchArguments;
            MaxResults = maxResults;
        }
    }
}
