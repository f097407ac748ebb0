/*
 * Carries the details of a request to copy one document into a shadow dossier: the publish
 * arguments, the document and dossier node ids, the dossier title, the shadow dossier node id and
 * a mass operation id. The constructor sets all of them at once, and the setters stay public.
 */
using System.Security.Principal;
using PrivaVia.F2.Messages.F2CShare;
using PrivaVia.F2;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    public class CopyDocumentToShadowDossierRequestedEvent
    {
        public F2ManagerPublishArgs Args { get; set; }
        public long DocumentNodeId { get; set; }
        public long DossierNodeId { get; set; }
        public string DossierTitle { get; set; }
        public long ShadowDossierNodeId { get; set; }

        public long MassOperationId { get; set; }
        /// <summary>
        /// The documentNode argument is stored as DocumentNodeId, and every other argument goes to
        /// the property of the matching name.
        /// </summary>
        public CopyDocumentToShadowDossierRequestedEvent(F2ManagerPublishArgs args, long documentNode, long dossierNodeId, string dossierTitle, long shadowDossierNodeId, long massOperationId)
        {
            Args = args;
            DocumentNodeId = documentNode;
            DossierNodeId = dossierNodeId;
            DossierTitle = dossierTitle;
            ShadowDossierNodeId = shadowDossierNodeId;
            MassOperationId = massOperationId;
        }
    }
}
