/*
 * Represents a dossier leaf in a case dossier folder tree. Both non-default constructors pass a
 * null Name. One stores only the dossier's node id; the other also keeps the dossier and copies
 * its NodeId.
 */
namespace PrivaVia.Product.F2.Common.FolderTrees.CaseDossiers
{
    public class CaseDossiersFile : CaseDossiersFolderItem
    {
        public F2Dossier Dossier { get; set; }

        public long DossierNodeId { get; set; }

        public CaseDossiersFile() { }

        public CaseDossiersFile(long id, long? parentId, long dossierNodeId)
            : base(id, parentId, name: null)
        {
            DossierNodeId = dossierNodeId;
        }

        /// <summary>
        /// A null dossier throws NullReferenceException when NodeId is read.
        /// </summary>
        public CaseDossiersFile(long id, long? parentId, F2Dossier dossier)
            : base(id, parentId, name: null)
        {
            Dossier = dossier;
            DossierNodeId = dossier.NodeId;
        }
    }
}
