/*
 * Stores extra e-mail addresses attached to an organisation unit, keyed by DocId, through a
 * generic handler for the ExtraEmail table. ExtraEmail maps a row and converts to and from the
 * transfer types. ExtraEmailHandler offers lookups by unit, address and account, plus create,
 * update and delete operations that run an administrator check first. After the write, each of
 * these operations raises an OrganizationModifiedDomainEvent for the unit. The user passed to the
 * constructor is the one every privilege check is made against.
 */
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.Organization.DomainEvents;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ExtraEmails;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.ExtraEmails;

/// <summary>
/// Row type for the ExtraEmail relation. Id is assigned by the database when a row is created.
/// </summary>
[Relation("ExtraEmail")]
public class ExtraEmail
{
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }

    public int DocId { get; set; }
    public string Email { get; set; }
    public string Name { get; set; }
    public string Account { get; set; }
    public string Server { get; set; }
    public bool Fetch { get; set; }
    public bool CanSendFrom { get; set; }
    public bool AlwaysUseMailbox { get; set; }
    public bool ReplyFromExtraEmail { get; set; }

    /// <summary>
    /// Copies every field from args except Id. An update therefore keeps the stored row's key, and
    /// a create leaves Id for the database to fill.
    /// </summary>
    public void ToExtraEmail(CreateOrUpdateExtraEmailArgs args)
    {
        DocId = args.DocId;
        Email = args.Email;
        Name = args.Name;
        Account = args.Account;
        Server = args.Server;
        Fetch = args.Fetch;
        CanSendFrom = args.CanSendFrom;
        AlwaysUseMailbox = args.AlwaysUseMailbox;
        ReplyFromExtraEmail = args.ReplyFromExtraEmail;
    }

    /// <summary>
    /// DocId is not carried into the DTO.
    /// </summary>
    public ExtraEmailDTO ToDTO()
    {
        return new ExtraEmailDTO(Id, Email, Name, Account, Server, Fetch, CanSendFrom, AlwaysUseMailbox,
        ReplyFromExtraEmail);
    }
}
public class ExtraEmailHandler
{
    private GenericHandler<ExtraEmail> Handler { get; set; }
    private RolePrivilegeHandler RolePrivilegeHandler;
    private EsdhUserInfo CurrentUser;
    private readonly ILog Logger;
    /// <summary>
    /// Shorthand localizer for the user-facing exception texts below.
    /// </summary>
    private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    public ExtraEmailHandler(EsdhUserInfo currentUser)
    {
        this.Handler = new GenericHandler<ExtraEmail>();
        this.CurrentUser = currentUser;
        RolePrivilegeHandler = new RolePrivilegeHandler(CurrentUser);
        Logger = LogManager.GetLogger(typeof(ExtraEmailHandler));
    }

    public List<ExtraEmail> GetExtraEmails(int docId)
    {
        // Returns every extra email of one unit, possibly an empty list.
        return Handler.Read("DocId = @DocId", new { DocId = docId });
    }

    public bool ExtraEmailExistsWithEmail(string email)
    {
        var extraEmails = GetExtraEmailFromEmail(email);
        return extraEmails.Count > 0;
    }

    public List<ExtraEmail> GetExtraEmailsFromEmailWithDiffDocId(string email, int docId)
    {
        // UPPER on both sides makes the match case-insensitive. Rows of the given unit are
        // excluded, so the caller only sees use by other units.
        return Handler.Read("UPPER(Email) = UPPER(@Email) AND DocId <> @DocId",
            new { Email = email, DocId = docId });
    }

    public List<ExtraEmail> GetExtraEmailsFromEmailWithSameDocId(string email, int docId)
    {
        // Same case-insensitive match, limited to the given unit. It is used to find duplicates
        // inside one unit.
        return Handler.Read("UPPER(Email) = UPPER(@Email) AND DocId = @DocId",
            new { Email = email, DocId = docId });
    }

    private ExtraEmail GetExtraEmailFromId(int id)
    {
        return Handler.Get(id);
    }

    /// <summary>
    /// Passes for an extra e-mail administrator or for a unit administrator at a superior organisation level of the
    /// given unit; anyone else gets AccessDeniedException.
    /// </summary>
    private void AdministratorCheck(int docId)
    {
        // Access is denied only when both tests fail. A global extra e-mail administrator passes
        // for any unit, while a unit administrator passes only for units under their privileged
        // organisation level.
        if (!CurrentUser.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.ExtraEmailAdministrator) &&
                !RolePrivilegeHandler.HasUserPrivilegeAtSuperiorOrgLevel(docId, RolePrivilege.PrivilegeTypeType.UnitAdministrator))
        {
            throw new PrivaVia.ErrorHandling.AccessDeniedException(
                _("You do not have the necessary rights to alter extra emails, a unit administrator may only do so in the unit where the privilege is active"));
        }
    }

    public void CreateOrUpdateExtraEmail(CreateOrUpdateExtraEmailArgs args)
    {
        AdministratorCheck(args.DocId);
        // Id greater than zero means update an existing row; otherwise a new row is created.
        if (args.Id > 0)
        {
            var extraEmail = GetExtraEmailFromId(args.Id);
            // If the update moves the row to a different unit, rights on the unit that currently
            // owns it are also required. This keeps a unit administrator from pulling another
            // unit's address into their own unit.
            if (extraEmail != null && extraEmail.DocId != args.DocId)
                AdministratorCheck(extraEmail.DocId);
            extraEmail.ToExtraEmail(args);
            Handler.Update(extraEmail);
        }
        else
        {
            var extraEmail = new ExtraEmail();
            extraEmail.ToExtraEmail(args);
            Handler.Create(extraEmail);
        }

        // The event is raised for args.DocId, the target unit, and only after the write has
        // succeeded.
        PrivaVia.Utility.DomainEvents.Raise(new OrganizationModifiedDomainEvent(CurrentUser,
            new EsdhParty() { DocId = args.DocId, IsOperational = true }));
    }

    public void DeleteExtraEmail(int id, int docId)
    {
        AdministratorCheck(docId);
        // The row is read only to find its owning unit. If no row is found, the second check is
        // skipped and the delete by id still runs.
        var existing = Handler.ReadSingleNullable("[Id] = @param1", id);
        if (existing != null && existing.DocId != docId)
            AdministratorCheck(existing.DocId);
        Handler.DeleteById(id);
        PrivaVia.Utility.DomainEvents.Raise(new OrganizationModifiedDomainEvent(CurrentUser,
            new EsdhParty() { DocId = docId, IsOperational = true }));
    }

    public void DeleteUnitExtraEmails(int docId)
    {
        AdministratorCheck(docId);
        // Removes all rows of the unit in one statement. The single check on docId covers every
        // row.
        Handler.Delete("DocId = @param1", docId);
        PrivaVia.Utility.DomainEvents.Raise(new OrganizationModifiedDomainEvent(CurrentUser,
            new EsdhParty() { DocId = docId, IsOperational = true }));
    }

    internal List<ExtraEmail> GetExtraEmailFromEmail(string mailAddress)
    {
        // Case-insensitive match on the address, across all units.
        return Handler.Read($@"UPPER(Email) = UPPER(@Email)", new {Email = mailAddress});
    }

    /// <summary>
    /// Gets a shared email based on account
    /// </summary>
    public ExtraEmail GetFromAccount(string account)
    {
        // Matches Account exactly, without the UPPER normalisation used for the Email lookups.
        return Handler.ReadSingleNullable("[Account] = @param1", account);
    }
}
