using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.OfficeMetaDataRemover;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.License;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Dossier.DossierSend
{
    /// <summary>
    /// Checks that a dossier's documents that are to go out cleaned (without Office metadata) can be
    /// cleaned.
    /// </summary>
    public class CanSendDocumentsAsCleanedService
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Cleaning needs the Office metadata remover licence. Without it the send fails only when a
        /// document's format option (or the default one, from the settings of user 0) asks for a
        /// cleaned format.
        /// </summary>
        public CanResult CanSendDocumentsAsCleaned(long dossierNodeId)
        {
            if (ObjectContainer.Instance.Resolve<ILicenseService>().LicenseInformation.OfficeMetaDataRemoverLicensed)
                return CanResult.Success;

            var defaultAttachmentFormat = ObjectContainer.Instance.Resolve<IF2UserSettingsHandler>().GetSettingsForUser(0).DossierDefaultAttachementFormat;
            if (new OfficeMetadataRemoverService().HasOfficeAttachmentsThatNeedstoBeCleaned(dossierNodeId, defaultAttachmentFormat))
                return CanResult.Failure(_("The documents cannot be sent without Office metadata, because there is no license to the Office metadata remover."));

            return CanResult.Success;
        }
    }
}
