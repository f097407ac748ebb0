/*
 * Names a signature and a dossier by id, plus a flag to force attached images.
 */
namespace PrivaVia.Product.F2.Common.Signatures
{
    public class AddSignatureToDossierArgument
    {
        public long Id { get; set; }
        public long DossierId { get; set; }
        public bool ForceAttachedImages { get; set; }
    }
}
