/*
 * Bit flags for optional beta features. Each feature has its own bit and a BetaFlagDescription
 * text. A second, smaller flag set, GeneralBetaFlags, has no descriptions.
 */
using System;

namespace PrivaVia.Product.F2.Common.BetaMode
{
    /// <summary>
    /// Flags allows several features at once. For example, OfficeOnlinePreview | OfficeOnlineEdit
    /// is 4 | 8 = 12.
    /// </summary>
    [Flags]
    public enum BetaFlags
    {
        /// <summary>
        /// Zero means no beta feature is on. Enum.HasFlag(None) returns true for any value, so test
        /// real bits instead.
        /// </summary>
        None = 0,

        [BetaFlagDescription("Enables logging of user interaction commands from the desktop client")]
        ClientLogCommands = 1 << 0,
        [BetaFlagDescription("Enables logging of web service calls from the desktop client")]
        ClientLogWebService = 1 << 1,
        [BetaFlagDescription("Enables office online preview")]
        OfficeOnlinePreview = 1 << 2,
        [BetaFlagDescription("Enables office online editing")]
        OfficeOnlineEdit = 1 << 3,
        [BetaFlagDescription("Enables prefilled webview pool")]
        WebViewPrefilledPool = 1 << 4,
        [BetaFlagDescription("Opens new windows and dialogs in the center of the originating window")]
        OpenWindowsCenterScreen = 1 << 5,
        [BetaFlagDescription("Enables merging with post-merge")]
        DocumentPostMerge = 1 << 6,
        [BetaFlagDescription("Enables permanent manual locking of documents from the destop client")]
        PermanentDocumentLockFromDesktop = 1 << 7,
        [BetaFlagDescription("Enables an option to show merge fields for approval process PDF templates from the document templates window")]
        ShowMergeFieldsForApprovalProcessPDFTemplates = 1 << 8,
        [BetaFlagDescription("Enables short links in F2")]
        ShortLinks = 1 << 9,
        [BetaFlagDescription("Enables Vector AI alpha build")]
        VectorAI = 1 << 10,
        /// <summary>
        /// Bit 11 is the highest one used, so a new flag takes shift 12 to avoid sharing a bit.
        /// </summary>
        [BetaFlagDescription("Changes the documents on the dossier to use a modern implementation")]
        DossierTreeAsList = 1 << 11
    }

    /// <summary>
    /// Independent flag set whose bits overlap BetaFlags numerically, so values of the two types
    /// must not be combined or cast into each other.
    /// </summary>
    [Flags]
    public enum GeneralBetaFlags
    {
        None = 0,
        QuickResourceCheck = 1 << 0,
        ElaborateServerExtract = 1 << 1,
    }
}
