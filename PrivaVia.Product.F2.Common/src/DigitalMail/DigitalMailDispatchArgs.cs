/*
 * Holds the arguments for an e-Boks dispatch of a dossier and the static checks that decide
 * whether one may be sent. CanSend applies its rules in a fixed order and returns the first
 * failure as a localized CanResult, or Success when every rule passes. The F2Dossier overload only
 * unpacks the dossier's active-version flag, title and parties. The shared settings service is
 * resolved from the container on first use and cached in a static field.
 */
using PrivaVia.Castle;
using PrivaVia.CPR;
using PrivaVia.F2;
using PrivaVia.F2.UIRules;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;
namespace PrivaVia.Product.F2.Common.DigitalMail;
public class DigitalMailDispatchArgs : SendWithCheckArgs
{
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    protected static ISharedSettingsService SharedSettingsService
    {
        // Resolved on first access and then cached, so later reads skip the container.
        get { return _sharedSettingsService ?? (_sharedSettingsService = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>()); }
    }
    private static ISharedSettingsService _sharedSettingsService;

    public DigitalMailDispatchArgs()
    {
        // no-op (needed for XML deserialization)
    }

    public DigitalMailDispatchArgs(long dossierNodeId, bool dossierWasJustCreated)
    {
        DossierNodeId = dossierNodeId;
        DossierWasJustCreated = dossierWasJustCreated;
    }

    public static CanResult CanSend(F2Dossier dossier, SenderAndReceivers sendersAndReceivers, IEnumerable<string> documentTitles)
    {
        return CanSend(dossier.ActiveVersion, dossier.Title, sendersAndReceivers.AllReceivers, sendersAndReceivers.Sender, documentTitles);
    }

    public static CanResult CanSend(bool activeVersion, string title, List<EsdhParty> receivers, EsdhParty sender, IEnumerable<string> documentTitles)
    {
        if (!activeVersion) return CanResult.Failure(_("Only the active version can be sent."));
        // A 50-character title passes; 51 fails.
        if (title.Length > 50) return CanResult.Failure(_("The title must be less than {0} characters.", 50));
        if (receivers.Count == 0) return CanResult.Failure(_("An e-Boks dispatch must have a recipient."));
        // A lone distribution list is rejected here with its own message; two or more receivers of
        // any kind fail on the next line.
        if (receivers.Count == 1 && receivers[0].IsDistributionList) return CanResult.Failure(_("An e-Boks dispatch cannot be sent to a distribution list."));
        if (receivers.Count > 1) return CanResult.Failure(_("An e-Boks dispatch can have at most one recipient."));
        var receiver = receivers[0];
        if (string.IsNullOrWhiteSpace(receiver.CVRCPR)) return CanResult.Failure(_("The recipient must have a CPR or CVR number."));

        // A null whitelist means no restriction. When it is set, both the configured numbers and
        // the receiver's number go through StripCPRHyphen, so they are compared in the same form.
        if (SharedSettingsService.AllowedCxrRecipients != null)
        {
            var allowedRecipientCxrNumbers = SharedSettingsService.AllowedCxrRecipients.Select(CPRUtility.StripCPRHyphen).ToArray();
            var cprStripped = CPRUtility.StripCPRHyphen(receiver.CVRCPR);

            if (!allowedRecipientCxrNumbers.Contains(cprStripped))
                return CanResult.Failure(_("The recipient is not part of the set of whitelisted recipients. See configuration setting {0} or ask the person responsible for F2.", "AllowedCxrRecipients"));
        }

        if (receiver.IsPrivate) return CanResult.Failure(_("An e-Boks dispatch cannot be sent to a private party."));
        if (sender == null) return CanResult.Failure(_("An e-Boks dispatch must have a sender."));
        // A null title sequence skips this rule; Skip(1) leaves the first title out of the
        // ElementsDistinct test.
        if (documentTitles != null && !documentTitles.Skip(1).ElementsDistinct()) return CanResult.Failure(_("An e-Boks dispatch cannot have multiple attachments with the same title."));
        return CanResult.Success;
    }

    /// <summary>
    /// Returns true for DossierDocument, AttachedDossierDocument and DossierMetadataDescription types.
    /// </summary>
    public static bool IsLegalDigitalMailAttachmentType(Document d)
    {
        // The negated pair of inequalities is true for DossierDocument or AttachedDossierDocument;
        // the second term adds DossierMetadataDescription.
        return !(d.F2DocumentType != F2DocumentType.DossierDocument && d.F2DocumentType != F2DocumentType.AttachedDossierDocument) || d.F2DocumentType == F2DocumentType.DossierMetadataDescription;
    }
}
