namespace PrivaVia.Cabinet.Server.Server.OfficeMetaDataRemover {
    using System.Collections.Generic;
    using System.Linq;
    using PrivaVia.Castle;
    using PrivaVia.Office.Common.Domain;
    using PrivaVia.Product.F2.Common;
    using PrivaVia.Product.F2.Common.CurrentUser;
    using PrivaVia.Product.F2.Common.DossierOperations;
    using PrivaVia.Product.F2.Common.License;
    using PrivaVia.Cabinet.Server.Server.Dossier;
    using PrivaVia.Cabinet.Server.Server.F2;
    using global::Castle.Core;

    /// <summary>
    /// Service for removing office metadata from attachments.
    /// </summary>
    public partial class OfficeMetadataRemoverService 
    {
        /// <summary>
        /// Gets the current user service.
        /// </summary>
        public ICurrentUserService CurrentUserService { get; } = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

        ICurrentUserInformation CurrentUserInformation { get => CurrentUserService.Context; }

        EsdhUserInfo CurrentUserInfo { get => CurrentUserInformation.CurrentUserInfo; }

        IF2UserSettingsHandler UserSettingsHandler { get; } = PrivaVia.Castle.ObjectContainer.Instance.Resolve<PrivaVia.Cabinet.Server.Server.F2.IF2UserSettingsHandler>();

        ILicenseService LicenseService { get; } = PrivaVia.Castle.ObjectContainer.Instance.Resolve<PrivaVia.Product.F2.Common.License.ILicenseService>();

        DocumentFormatOptionsHandler DocumentFormatOptionsHandler { get; }

        F2DossierHandler DossierHandler { get; }

        /// <summary>
        /// Checked first, so without the license no dossier is read.
        /// </summary>
        bool Licensed { get => this.LicenseService.LicenseInformation.OfficeMetaDataRemoverLicensed; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OfficeMetadataRemoverService"/> class.
        /// </summary>
        public OfficeMetadataRemoverService() {
            this.DocumentFormatOptionsHandler = new DocumentFormatOptionsHandler(this.CurrentUserInfo);
            this.DossierHandler = new F2DossierHandler();
        }

        /// <summary>
        /// Determines if the office metadata remover should be used.
        /// </summary>
        /// <param name="dossierNodeId">The dossier node id.</param>
        /// <param name="hasExternalRecipients">Indicates if the dossier has external recipients.</param>
        /// <returns><see langword="true"/> if the office metadata remover should be used; otherwise, <see langword="false"/>.</returns>
        public bool UseOfficeMetadataRemover(long dossierNodeId, bool hasExternalRecipients) {
            // We only remove the office metadata if licensed and the document is outgoing.
            if (!this.Licensed || !hasExternalRecipients) {
                return false;
            }

            // Settings for user 0 supply the default format. The current user's own settings are
            // not used.
            var settings = this.UserSettingsHandler.GetSettingsForUser(0);
            DocumentAttachmentFormat defaultAttachmentFormat = settings.DossierDefaultAttachementFormat;
            return this.HasOfficeAttachmentsThatNeedstoBeCleaned(dossierNodeId, defaultAttachmentFormat);
        }

        public bool HasOfficeAttachmentsThatNeedstoBeCleaned(long dossierNodeId, DocumentAttachmentFormat defaultAttachmentFormat) {
            List<DossierSubNode> subNodes = this.DossierHandler.GetSubNodesForF2Dossier(dossierNodeId, true, false);
            // Splits documents attached directly from sub-dossiers. Direct documents are checked
            // first, and a sub-dossier is opened only if none of them needs cleaning.
            var lookup = subNodes.ToLookup(node => node.IsDocument);

            if (lookup[true].Any(doc => this.AttachmentNeedsCleaning(defaultAttachmentFormat, doc.Document))) {
                return true;
            }

            foreach (var node in lookup[false]) {
                // Only the sub-dossier's direct child documents are checked. Deeper levels are not
                // searched.
                Document[] docsInSubDossier = DocHandler.GetChildrenDocuments(node.AttachedDossier.NodeId, false, false, CurrentUserInfo);
                if (docsInSubDossier.Any(doc => this.AttachmentNeedsCleaning(defaultAttachmentFormat, doc))) {
                    return true;
                }
            }

            return false;
        }

        private bool AttachmentNeedsCleaning(DocumentAttachmentFormat defaultAttachmentFormat, Document doc) {
            // Only attach files with the defined extensions are relevant for office meta data removal
            if (!OfficeMetaDataRemoverInterface.FileExtensionEnabled(doc.FileExtension)) {
                return false;
            }

            var formatOptions = this.DocumentFormatOptionsHandler.GetFormatOptionsForDocument(doc.DocumentId);
            // A document's own format option overrides the dossier default. Only the two "Cleaned"
            // formats (without office metadata) need cleaning.
            DocumentAttachmentFormat selectedFormat = formatOptions?.DocumentAttachmentFormat ?? defaultAttachmentFormat;
            return selectedFormat == DocumentAttachmentFormat.PdfCleaned ||
                selectedFormat == DocumentAttachmentFormat.OriginalCleaned;
        }
    }
}
