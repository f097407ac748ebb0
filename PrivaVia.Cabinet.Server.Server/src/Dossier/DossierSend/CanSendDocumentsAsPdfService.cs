using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.PdfGenerator.Common.Domain;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Dossier.DossierSend
{
    /// <summary>
    /// Checks that a dossier's documents that are to go out as PDF have a PDF version.
    /// </summary>
    public class CanSendDocumentsAsPdfService
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// With documentNodeIds null every visible document of the dossier is checked. When
        /// convertible documents are not sent as PDF there is nothing to check. A PDF that is still
        /// being made asks the user to try again; one that cannot be made names the document.
        /// </summary>
        public CanResult CanSendDocumentsAsPdf(long dossierNodeId, IEnumerable<long> documentNodeIds, bool sendConvertableDocumentsAsPdf)
        {
            if (!sendConvertableDocumentsAsPdf)
                return CanResult.Success;

            var userInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            var documents = DocHandler.GetNoneHiddenChildrenDocuments(dossierNodeId, false, userInfo)
                .Where(d => documentNodeIds == null || documentNodeIds.Contains(d.NodeId));

            foreach (var document in documents)
            {
                switch (document.PdfStatus)
                {
                    case PdfStatusType.CantCreate:
                    case PdfStatusType.UnderConstructionFailed:
                    case PdfStatusType.PasswordProtected:
                    case PdfStatusType.BadFormat:
                        return CanResult.Failure(_("The document '{0}' cannot be converted to PDF.", document.Title));
                    case PdfStatusType.DoesntExist:
                    case PdfStatusType.UnderConstruction:
                    case PdfStatusType.UnderReConstruction:
                        return CanResult.Failure(_("PDF versions of all the dossier's documents does not exist yet. Try to send again in a short while."));
                }
            }

            return CanResult.Success;
        }
    }
}
