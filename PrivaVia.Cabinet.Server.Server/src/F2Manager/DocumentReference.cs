/*
 * Holds a document node id together with the id and title of its dossier.
 */
namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    public class DocumentReference
    {
        public long DossierNodeId { get; set; }
        public long NodeId { get; set; }
        public string DossierTitle { get; set; }

        public DocumentReference()
        {

        }       
    }
}
