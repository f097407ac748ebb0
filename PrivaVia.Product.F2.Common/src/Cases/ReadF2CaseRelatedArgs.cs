/*
 * Reads a case, with flags to load its dossiers and its related-case count.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class ReadF2CaseRelatedArgs : BaseCaseArgs
    {
        public bool LoadDossiers { get; set; }
        public bool LoadRelatedCasesCount { get; set; }
    }
}
