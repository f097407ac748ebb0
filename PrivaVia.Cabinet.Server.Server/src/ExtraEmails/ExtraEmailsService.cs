/*
 * Exposes extra e-mail management to callers and adds licensing and input rules on top of
 * ExtraEmailHandler, which handles storage and privilege checks. GetExtraEmails,
 * CreateOrUpdateExtraEmail and DeleteExtraEmail first require the shared-mailbox license;
 * DeleteUnitExtraEmails and GetFromAccount do not. Create and update first validate the address
 * and name. They then reject an address the same unit already has (creates only). Unless the
 * AllowSameEmailForMultipleParties app setting is exactly "true", they also reject an address used
 * by any party or by another unit's extra email. The write methods return the unit's refreshed
 * list as DTOs.
 */
using PrivaVia.Cabinet.Server.Server.License;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ExtraEmails;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using System.Configuration;

namespace PrivaVia.Cabinet.Server.Server.ExtraEmails;

public class ExtraEmailsService
{
    private ExtraEmailHandler ExtraEmailHandler;
    private EsdhUserInfo UserInfo;
    private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    /// <summary>
    /// A new LicenseService is created and queried on every access, so each call sees the current
    /// license state.
    /// </summary>
    bool SharedMailboxesLicensed => new LicenseService().LicenseInformation.SharedMailboxesLicensed;

    /// <summary>
    /// The parameterless form takes the acting user from the current-user service in the container.
    /// </summary>
    public ExtraEmailsService()
        : this(ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
    {
    }

    public ExtraEmailsService(EsdhUserInfo uinf)
    {
        UserInfo = uinf;
        this.ExtraEmailHandler = new ExtraEmailHandler(uinf);
    }

    public List<ExtraEmailDTO> GetExtraEmails(int docId)
    {
        if (!SharedMailboxesLicensed)
        {
            throw new AccessDeniedException(_("No license to shared mailboxes"));
        }

        return ExtraEmailHandler.GetExtraEmails(docId).Select(extraEmail => extraEmail.ToDTO()).ToList();
    }

    private void ValidateCreateOrUpdateExtraEmailArgs(CreateOrUpdateExtraEmailArgs args)
    {
        // Email and Name share this limit; for example, a 256-character address is rejected before
        // its format is checked.
        var maxColumnSize = 255;
        var invalidAddress = "";
        if (string.IsNullOrWhiteSpace(args.Email)) throw new ValidationException(_("The email provided is empty"));
        if (args.Email.Length > maxColumnSize)
            throw new ValidationException(_("The email has more than {0} characters"), maxColumnSize);
        // Whatever IsValidEMail writes into invalidAddress is shown in the error message.
        if (!args.Email.IsValidEMail(ref invalidAddress))
            throw new ValidationException(_($"Invalid email address: {{0}}"), invalidAddress);
        if (string.IsNullOrWhiteSpace(args.Name)) throw new ValidationException(_("Name is empty"));
        if (args.Name.Length > maxColumnSize)
            throw new ValidationException(_("The name has more than {0} characters"), maxColumnSize);
    }

    /// <summary>
    /// The same-unit duplicate check runs only on create, so an update that keeps its own address
    /// is not rejected against its own row.
    /// </summary>
    private void EmailExist(string email, int docId, bool isCreating)
    {
        // Check if email already is used by this party
        if (isCreating)
        {
            var extraEmailsFromEmailWithSameDocId = ExtraEmailHandler.GetExtraEmailsFromEmailWithSameDocId(email, docId);
            if (extraEmailsFromEmailWithSameDocId.Count > 0)
                throw new ValidationException(_(
                    $"The extra email '{{0}}' have already been used by the same unit, a unit can not have more instances of the same extra email.",
                    email));
        }

        // Check if email already is used by any other mailboxes in the system
        if (ConfigurationManager.AppSettings["AllowSameEmailForMultipleParties"] != "true")
        {
            // A party whose own e-mail matches blocks the address unless the setting allows it to
            // be shared.
            EsdhParty esdhPartyFromEmail = EsdhPartyHandler.GetPartyFromEmail(email, UserInfo);
            if (esdhPartyFromEmail != null)
            {
                throw new ValidationException(
                    _($"The email '{{0}}' is already used by '{{1}}', the system only allows each email to be used once.",
                    email, esdhPartyFromEmail.DisplayTitle));
            }

            // Check if email already is used in a different extraEmail on a different party
            var extraEmailsFromEmailWithDiffDocId = ExtraEmailHandler.GetExtraEmailsFromEmailWithDiffDocId(email, docId);
            // Only the first conflicting row is reported, even when several units use the address.
            if (extraEmailsFromEmailWithDiffDocId is not null && extraEmailsFromEmailWithDiffDocId.Count > 0)
            {
                var extraEmail = extraEmailsFromEmailWithDiffDocId.First();
                // If the owning unit cannot be resolved as a party, the message falls back to the
                // extra email's own Name.
                var esdhParty = EsdhPartyHandler.GetOrganizationAsEsdhParty(extraEmail.DocId, UserInfo);
                throw new ValidationException(_(
                        $"The email '{{0}}' is already used by '{{1}}' (as an extra email), the system only allows each email to be used once.",
                    email, esdhParty is not null ? esdhParty.DisplayTitle : extraEmail.Name));
            }
        }
    }

    public List<ExtraEmailDTO> CreateOrUpdateExtraEmail(CreateOrUpdateExtraEmailArgs args)
    {
        if (!SharedMailboxesLicensed)
        {
            throw new AccessDeniedException(_("No license to shared mailboxes"));
        }

        ValidateCreateOrUpdateExtraEmailArgs(args);
        // Id 0 marks a create here; any other Id skips the same-unit duplicate check.
        EmailExist(args.Email, args.DocId, args.Id == 0);
        ExtraEmailHandler.CreateOrUpdateExtraEmail(args);
        // Re-reads the list through the licensed path and returns it for the unit named in args.
        return GetExtraEmails(args.DocId);
    }

    public void DeleteUnitExtraEmails(int docId)
    {
        var pool = ExtraEmailHandler.GetExtraEmails(docId);
        // When the unit has no extra emails, the handler is not called, so no privilege check runs
        // and no organisation-modified event is raised.
        if (pool.Any()) ExtraEmailHandler.DeleteUnitExtraEmails(docId);
    }

    public List<ExtraEmailDTO> DeleteExtraEmail(DeleteExtraEmailArgs args)
    {
        if (!SharedMailboxesLicensed)
        {
            throw new AccessDeniedException(_("No license to shared mailboxes"));
        }

        // Privilege checks and the event happen inside the handler. Any AccessDeniedException
        // reaches the caller before the list is re-read.
        ExtraEmailHandler.DeleteExtraEmail(args.Id, args.DocId);
        return GetExtraEmails(args.DocId);
    }

    /// <summary>
    /// Looks up the shared email based on account
    /// </summary>
    /// <param name="account"> in the form of a whole email address (example@domain.com) </param>
    public ExtraEmail GetFromAccount(string account)
    {
        // Null, empty or whitespace-only accounts are rejected before the database is queried.
        Condition.Requires(account, nameof(account)).IsNotNullOrWhiteSpace();

        return ExtraEmailHandler.GetFromAccount(account);
    }
}
