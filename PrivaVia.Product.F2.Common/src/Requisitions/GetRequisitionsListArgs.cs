/*
 * Pairs dossier search arguments with a maximum result count.
 */
namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class GetRequisitionsListArgs
    {
        public F2DossierSearchArguments SearchArgs { get; set; }
        public int MaxCount { get; set; }
    }
}
