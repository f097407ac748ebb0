/*
 * Asks whether a dossier may be added to the given case node.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class CanAddDossierToCaseArgs
    {
        public long CaseNodeId { get; set; }
    }
}
