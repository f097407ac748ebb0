/*
 * Asks to begin a local edit of a document in a dossier, with a confirmation flag.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
    public class TryBeginLocalEditFromNodeIdArgs : IUserConfirmationArgs
    {
        public long DossierNodeId { get; set; }
        public long DocumentNodeId { get; set; }
        public bool Confirmed { get; set; }
    }
}
