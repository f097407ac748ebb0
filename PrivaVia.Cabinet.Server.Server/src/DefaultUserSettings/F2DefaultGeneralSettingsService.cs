/*
 * Manages default settings of four kinds (user setups, column, list and ribbon settings). It lists
 * them, deletes them, refetches them from a user, pushes them to users and saves the mapping of
 * role types to default settings. Each public method that handles a particular kind switches on
 * SettingsTypes and hands off to one of the four per-kind services built in the constructor.
 * Delete, refetch and push also record an operation through CreateOperation. Pushing gathers
 * recipients from several sources, applies the setting to each one, logs an operation item per
 * recipient and then sends a notification dossier to each authority's group of receivers.
 */
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.Teams;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DefaultUserSettings;
using PrivaVia.Product.F2.Common.GridSettings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrivaVia.Product.F2.Common.Teams;
using PrivaVia.Cabinet.Server.Server.DistributionList;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using System.Data.SqlClient;
using PrivaVia.Cabinet.Server.Server.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
  public class F2DefaultGeneralSettingsService : F2DefaultSettingsService
  {
    readonly ILog Logger = LogManager.GetLogger(typeof(F2DefaultGeneralSettingsService));

    /// <summary>
    /// Resolved from the container on every access rather than held in a field, so each use gets
    /// whatever the container returns at that moment.
    /// </summary>
    private static IEsdhOrganizationHandler EsdhOrganizationHandler
    {
      get
      {
        return ObjectContainer.PrivaViaInstance.Resolve<IEsdhOrganizationHandler>();
      }
    }
    F2DossierImportFactory DossierImportFactory { get; }
    TeamHandler TeamHandler { get; }
    F2UserDefaultSettingsOperationItemHandler OperationItemHandler { get; }

    F2UserDefaultSettingsService F2UserDefaultSettingsService { get; }

    F2DefaultGridSettingsService F2DefaultGridSettingsService { get; }

    F2DefaultListSettingsService F2DefaultListSettingsService { get; }

    F2DefaultRibbonSettingsService F2DefaultRibbonSettingsService { get; }
    /// <summary>
    /// The four per-kind services created here are the targets of every SettingsTypes switch below;
    /// the operation item handler is bound to CurrentUserInfo at construction.
    /// </summary>
    public F2DefaultGeneralSettingsService()
    {
      DossierImportFactory = new F2DossierImportFactory();
      TeamHandler = new TeamHandler();
      OperationItemHandler = new F2UserDefaultSettingsOperationItemHandler(CurrentUserInfo);

      F2UserDefaultSettingsService = new F2UserDefaultSettingsService();
      F2DefaultGridSettingsService = new F2DefaultGridSettingsService();
      F2DefaultListSettingsService = new F2DefaultListSettingsService();
      F2DefaultRibbonSettingsService = new F2DefaultRibbonSettingsService();
    }

    /// <summary>
    /// Brings the stored role type mappings in line with the given list. First, every stored
    /// mapping whose id is absent from the list is deleted. Then each non-null entry is checked and
    /// saved. Because checking happens per entry after the deletions, a missing default setting
    /// throws part way through, and the deletions and earlier entries are already stored. Example:
    /// stored ids 1, 2, 3 and list ids 2, 4 give deletes of 1 and 3, then a create-or-update for 2
    /// and for 4.
    /// </summary>
    public void SaveDefaultUserSettingRoletypes(List<DefaultSettingRoletypesDTO> list)
    {
      var DBroleType = DefaultSettingRoletypesHandler.GetDefaultUserSettingRoletypes();

      var itemIds = new HashSet<int>(list.Select(d => d.Id));
      foreach (var roletype in DBroleType)
      {
        if (!itemIds.Contains(roletype.id))
        {
          DefaultSettingRoletypesHandler.DeleteDefaultUserSettingRoleTypeById(roletype.id);
        }
      }

      for (int i = 0; i < list.Count; i++)
      {
        if (list[i] != null)
        {
          try
          {
            // Existence is signalled by a MissingResourceException rather than a return value. It
            // is turned into a ValidationException that carries only the setting's name, while the
            // log keeps the id and the original message.
            DefaultSettingsItemHandler.DefaultUserSettingExists(list[i].DefaultUserSettingId);
          }
          catch (MissingResourceException e)
          {
            Logger.ErrorFormat("The default user setting: '{0}' with id: '{1}' does not exist anymore, error: {2}", list[i].DefaultUserSettingName, list[i].DefaultUserSettingId, e.Message);
            throw new ValidationException(_("The default user setting: '{0}' does not exist anymore", list[i].DefaultUserSettingName));
          }

          DefaultSettingRoletypesHandler.CreateOrUpdateDefaultUserSettingRoletype(new F2UserDefaultSettingRoletypes(list[i]));
        }
      }
    }

    /// <summary>
    /// Builds one DTO per stored default setting by asking the matching per-kind service for its
    /// details. The result can be shorter than the stored list because user setups for which the
    /// service returns null are left out, and unknown types are only logged.
    /// </summary>
    public List<DefaultSettingsDTO> GetDefaultSettings()
    {
      var result = new List<DefaultSettingsDTO>();
      var itemsFromDBOutside = DefaultSettingsItemHandler.GetDefaultSettings();

      foreach (var item in itemsFromDBOutside)
      {
        switch (item.SettingsType)
        {
          case SettingsTypes.UserSetups:
            var userSettings = F2UserDefaultSettingsService.GetSelectedDefaultUserSettings(item);
            if (userSettings is null)
              continue;
            result.Add(userSettings);
            break;
          case SettingsTypes.ColumnSettings:
            var gridSettings = F2DefaultGridSettingsService.GetSelectedDefaultGridSettings(item.Id);
            result.Add(item.ToDTO(gridSettings, item.SettingsType));
            break;
          case SettingsTypes.ListSettings:
            var listSettings = F2DefaultListSettingsService.GetSelectedDefaultListSettings(item.Id);
            result.Add(item.ToDTO(listSettings, item.SettingsType));
            break;
          case SettingsTypes.RibbonSettings:
            var ribbonSettings = F2DefaultRibbonSettingsService.GetSelectedDefaultRibbonSettings(item.Id);
            result.Add(item.ToDTO(ribbonSettings));
            break;
          default:
            Logger.Warn($"Unexpected type encounted while fetching settings: {item.SettingsType}. Skipped.");
            break;
        }
      }

      return result;
    }

    /// <summary>
    /// Deletion is refused while any role type mapping still points at the setting. Otherwise the
    /// kind-specific data is removed first, then the shared default setting row, then a Delete
    /// operation is recorded. An unknown type throws before anything is removed. For user setups,
    /// args.F2UserSettingsId must have a value, because .Value on an empty nullable throws
    /// InvalidOperationException.
    /// </summary>
    public void DeleteDefaultUserSettings(DeleteDefaultUserSettingArgs args)
    {
      if (DefaultSettingRoletypesHandler.DefaultUserSettingIsUsed(args.DefaultUserSettingId))
        throw new ValidationException(_("The default user setting can not be deleted as it is used in a role type mapping."));

      switch (args.SettingsType)
      {
        case SettingsTypes.UserSetups:
          F2UserDefaultSettingsService.DeleteDefaultUserSetting(args.DefaultUserSettingId, args.F2UserSettingsId.Value);
          break;
        case SettingsTypes.ColumnSettings:
          F2DefaultGridSettingsService.DeleteDefaultGridSettings(args.DefaultUserSettingId);
          break;
        case SettingsTypes.ListSettings:
          F2DefaultListSettingsService.DeleteDefaultListSettings(args.DefaultUserSettingId);
          break;
        case SettingsTypes.RibbonSettings:
          F2DefaultRibbonSettingsService.DeleteDefaultRibbonSettings(args.DefaultUserSettingId);
          break;
        default:
          throw new NotImplementedException($"Deletion not implemented for settings type: {args.SettingsType}");
      }
      DefaultSettingsItemHandler.DeleteDefaultSetting(args.DefaultUserSettingId);

      CreateOperation(OperationType.Delete, args.DefaultUserSettingId);
    }

    /// <summary>
    /// The staff id is resolved from args.DocId and passed to the user-setup and list refetches;
    /// grid and ribbon refetches need only the stored mapping. The last-updated stamp and the
    /// recorded operation use the Id of the DTO returned by the per-kind service.
    /// </summary>
    public DefaultSettingsDTO ReFetchDefaultSettings(ReFetchDefaultUserSettingArgs args)
    {
      var staffId = UserHandler.GetStaffId(args.DocId);
      var itemFromDB = DefaultSettingsItemHandler.GetMappingFromId(args.DefaultSettingId);

      DefaultSettingsDTO updatedDTO;
      switch (args.SettingsType)
      {
        case SettingsTypes.UserSetups:
          // User setups are checked up front here so that a missing id gives a clear message
          // instead of the nullable's own exception.
          if (!args.F2UserSettingsId.HasValue)
            throw new InvalidOperationException("Refetch of user setups must be called with a user settings id");
          updatedDTO = F2UserDefaultSettingsService.RefetchDefaultUserSettings(staffId, itemFromDB, args.F2UserSettingsId.Value);
          break;
        case SettingsTypes.ColumnSettings:
          updatedDTO = F2DefaultGridSettingsService.RefetchDefaultGridSettings(itemFromDB);
          break;
        case SettingsTypes.ListSettings:
          updatedDTO = F2DefaultListSettingsService.RefecthDefaultListSettings(staffId, itemFromDB);
          break;
        case SettingsTypes.RibbonSettings:
          updatedDTO = F2DefaultRibbonSettingsService.RefetchDefaultRibbonSettings(itemFromDB);
          break;
        default:
          throw new NotImplementedException($"Could not refetch for the settingstype {args.SettingsType}");
      }

      DefaultSettingsItemHandler.UpdateLastUpdated(updatedDTO.Id);
      CreateOperation(OperationType.ReFetchDefaultSettingFromUser, updatedDTO.Id);
      return updatedDTO;
    }

    /// <summary>
    /// Recipients are collected from distribution lists, teams, organisation units and explicitly
    /// listed users, in that order, without de-duplication. A user reached through several sources
    /// is therefore pushed to once per occurrence. The notification set in the helper still holds
    /// each doc id only once.
    /// </summary>
    public PushDefaultUserSettingsResult PushDefaultUserSettings(PushDefaultUserSettingsArgs args)
    {
      var usersToPushTo = new List<PushDefaultUserSettingsToUser>();

      foreach (var distributionListDocId in args.DistributionListDocIds)
      {
        DistributionListService distributionListService = new();
        var distributionListParties = distributionListService.ExpandDistributionList(distributionListDocId, true, false, true);
        // Parties that come back without a DocId are dropped by AddPartiesToResult.
        AddPartiesToResult(usersToPushTo, distributionListParties);
      }

      foreach (var teamDocId in args.TeamDocIds)
      {
        var teamParties = TeamHandler.GetParties(teamDocId, 1103, true);
        AddTeamPartiesToResult(usersToPushTo, teamParties);
      }

      foreach (var unitDocId in args.UnitDocIds)
        usersToPushTo.AddRange(GetPartiesFromUnit(unitDocId));

      usersToPushTo.AddRange(args.Users);

      // With a trust code, the recipients narrow to users holding it. If the trust code is the
      // only source, those users are read directly from the database. Otherwise the gathered list
      // is filtered against the trust code's user ids, keeping order and duplicates. Example:
      // gathered doc ids [5, 7, 5] and trust code ids {5, 9} give [5, 5]; 9 is not added. Without
      // a trust code this stays null and the full gathered list is used.
      List<PushDefaultUserSettingsToUser> trustCodeUsers = null;
      if (args.TrustCodeId.HasValue)
      {
        if (OnlyTrustCode(args))
        {
          trustCodeUsers = GetUsersWithTrustCode(args.TrustCodeId.Value);
        }
        else // This is not as efficient since we both get all and all specified users. 
        {
          var trustCodeUserIdSet = new HashSet<int>(GetDocIdsWithTrustCode(args.TrustCodeId.Value).Select(u => u.UserId));
          trustCodeUsers = [];

          foreach (var user in usersToPushTo)
          {
            if (trustCodeUserIdSet.Contains(user.DocId))
              trustCodeUsers.Add(user);
          }
        }
      }

      PushDefaultUserSettingsResult result = PushDefaultUserSettingsHelper(args, trustCodeUsers ?? usersToPushTo);

      return result;
    }

    /// <summary>
    /// An empty user list returns a result with default values and records no operation. Otherwise
    /// a single Push operation covers all users. Each user is pushed to according to the settings
    /// type: grid and ribbon by doc id, list and user setups by staff id.
    /// </summary>
    private PushDefaultUserSettingsResult PushDefaultUserSettingsHelper(PushDefaultUserSettingsArgs args, List<PushDefaultUserSettingsToUser> users)
    {
      var result = new PushDefaultUserSettingsResult();

      if (users.Count > 0)
      {
        var docIds = new HashSet<int>();
        int operationId = CreateOperation(OperationType.Push, args.DefaultUserSettingId);
        var ignoredReceivers = new List<string>();
        foreach (var toUser in users)
        {
          int staffId = UserHandler.GetStaffId(toUser.DocId);

          Employee emp = EmployeeHandler.GetEmployee(staffId);
          // Users with limited access still receive the pushed setting but are kept out of docIds,
          // so they get no notification and are not counted in UpdatedUsers.
          if (!emp.LimitedUserAccess)
          {
            docIds.Add(toUser.DocId);
          }

          switch (args.SettingsType)
          {
            case SettingsTypes.UserSetups:
              bool noErrors = F2UserDefaultSettingsService.PushDefaultUserSetting(args.DefaultUserSettingId, args.F2UserSettingsId.Value, staffId);
              // A false result from the user-setup push marks the user as ignored and takes them
              // back out of the notification set. Their operation item is still written below.
              if (!noErrors)
              {
                ignoredReceivers.Add(toUser.DocTitle);
                docIds.Remove(toUser.DocId);
              }
              break;
            case SettingsTypes.ColumnSettings:
              F2DefaultGridSettingsService.PushDefaultGridSettings(args.DefaultUserSettingId, toUser.DocId);
              break;
            case SettingsTypes.ListSettings:
              F2DefaultListSettingsService.PushDefaultListSettings(staffId, args.DefaultUserSettingId);
              break;
            case SettingsTypes.RibbonSettings:
              F2DefaultRibbonSettingsService.PushDefaultRibbonSettings(args.DefaultUserSettingId, toUser.DocId);
              break;
            default:
              Logger.Warn($"Settingstype: {args.SettingsType} is not supported for push. Skipped.");
              docIds.Remove(toUser.DocId);
              // continue skips the operation item, so unsupported types leave only the Push
              // operation with no items for these users.
              continue;
          }

          OperationItemHandler.CreateOperationItem(new F2UserDefaultSettingsOperationItem
          {
            OperationId = operationId,
            AffectedDocId = toUser.DocId
          });
        }

        // Receivers come from the de-duplicated, filtered docIds set, so UpdatedUsers counts
        // notified users rather than the number of push calls made.
        List<EsdhParty> receivers = docIds.Select(docId => EsdhPartyHandler.GetUserAsEsdhParty(null, docId, CurrentUserInfo, true, false)).ToList();

        CreateDossierNotification(args.MsgToUsers, receivers);

        result.UpdatedUsers = receivers.Count;

        if (ignoredReceivers.Count > 0)
        {
          result.IgnoredUsers = ignoredReceivers.Count;

          var ignoredDossiersMsg = new StringBuilder();
          foreach (var ignoredReceiver in ignoredReceivers)
            ignoredDossiersMsg.AppendLine(ignoredReceiver);

          // The placeholders place two line breaks before the list of ignored names, one name per
          // line, and a final line break before the closing sentence.
          result.ErrorMessage = _("Some of the users did not receive the default user settings. Due to them not having logged in yet. This affects the following users:{0}{1}{2}{3}The rest of the users received the default user setting.",
            Environment.NewLine,
            Environment.NewLine,
            ignoredDossiersMsg.ToString(),
            Environment.NewLine);
        }
      }

      return result;
    }

    /// <summary>
    /// Parties without a DocId cannot be pushed to, so they are skipped.
    /// </summary>
    private static void AddPartiesToResult(List<PushDefaultUserSettingsToUser> result, List<EsdhParty> parties)
    {
      foreach (var party in parties)
      {
        if (!party.DocId.HasValue)
          continue;
        result.Add(new PushDefaultUserSettingsToUser { DocId = party.DocId.Value, DocTitle = party.Name });
      }
    }

    /// <summary>
    /// Team parties always carry a user id, so every one is added.
    /// </summary>
    private static void AddTeamPartiesToResult(List<PushDefaultUserSettingsToUser> result, List<TeamParty> teamParties)
    {
      foreach (var party in teamParties)
        result.Add(new PushDefaultUserSettingsToUser { DocId = party.UserId, DocTitle = party.UserName });
    }

    private static List<PushDefaultUserSettingsToUser> GetPartiesFromUnit(int organizationId)
    {
      var usersInOrg = EsdhOrganizationHandler.GetUsersInOrganization(organizationId);
      return usersInOrg.Select(u => new PushDefaultUserSettingsToUser { DocId = u.Id, DocTitle = u.Name }).ToList();
    }

    /// <summary>
    /// Returns the user id of each membership in the given trust code that has no end date or ends
    /// in the future. The column name matches UserIdWrapper.UserId.
    /// </summary>
    private static List<UserIdWrapper> GetDocIdsWithTrustCode(int trustCodeId)
    {
      var dbHandler = new GenericHandler<UserIdWrapper>();

      var rawSqlReader = dbHandler.ReadFromRawSql($@"
          select 
            UserId 
          from 
	          Membership
	            JOIN UserDetails on Membership.StaffId = UserDetails.StaffId
              JOIN TrustCode on Membership.trustCode = TrustCode.trustCode and (Membership.endDate is null OR Membership.endDate > GETDATE())
          where 
	          TrustCode.id = {trustCodeId}", new Dictionary<string, object>());

      return rawSqlReader;
    }

    /// <summary>
    /// True only when all four recipient sources are empty, leaving the trust code as the only way
    /// to choose users.
    /// </summary>
    private static bool OnlyTrustCode(PushDefaultUserSettingsArgs args)
    {
      return args.DistributionListDocIds.Count == 0 && args.TeamDocIds.Count == 0 && args.UnitDocIds.Count == 0 && args.Users.Count == 0;
    }

    /// <summary>
    /// Returns distinct active users (docActive = 1) with a current membership in the trust code.
    /// Columns are aliased to DocId and docTitle to fill PushDefaultUserSettingsToUser. Unlike the
    /// query used for filtering, this one also requires docActive = 1.
    /// </summary>
    private static List<PushDefaultUserSettingsToUser> GetUsersWithTrustCode(int trustCodeId)
    {
      var dbHandler = new GenericHandler<PushDefaultUserSettingsToUser>();

      var rawSqlReader = dbHandler.ReadFromRawSql($@"
          select 
            distinct [User].id as DocId,
			      docTitle
          from 
	          Membership
	            JOIN [User] on Membership.StaffId = [User].StaffId
				      JOIN TrustCode on Membership.trustCode = TrustCode.trustCode and (Membership.endDate is null OR Membership.endDate > GETDATE())
	        where
		        docActive = 1 AND TrustCode.id = {trustCodeId}", new Dictionary<string, object>());

      return rawSqlReader;
    }

    /// <summary>
    /// The admin's message is HTML-encoded and its newlines become &lt;br&gt;, because it is placed
    /// inside the HTML body. Receivers are grouped by AuthorityId, and one incoming dossier is
    /// created per authority and added to that group's inboxes.
    /// </summary>
    private void CreateDossierNotification(string adminMsg, List<EsdhParty> receivers)
    {
      string subject = _("Your user settings have been updated");
      string text = _("At {0} your user settings were updated by an admin, please restart the client in order to ensure you actually use the latest user settings.", DateTimeUtility.GetPrivaViaNow());
      if (!string.IsNullOrWhiteSpace(adminMsg))
      {
        text += "<br><br>";
        // The message is embedded in HTML, so it is HTML-encoded and newlines are turned into
        // line breaks.
        text += System.Net.WebUtility.HtmlEncode(adminMsg).Replace("\n", "<br>");
      }

      string msg = $@"
        <html>
        <body>

        <p>{text}</p>

        </body>
        </html>";

      // Taken once before the loop, outside any impersonation, so the responsible party stays the
      // current user for every group.
      var currentUserParty = DossierImportFactory.GetCurrentUserReference();

      foreach (var receiverGroup in receivers.GroupBy(r => r.AuthorityId.Value))
      {
        var authorityId = receiverGroup.Key;
        // For another authority, the dossier is created while impersonating the group's first
        // receiver. For the current user's own authority the impersonator is null, and a using
        // declaration on null simply skips disposal.
        using var currentUserImpersonator = GetImpersonatorForNotification(authorityId, receiverGroup.First());

        var dossierFactory = new F2DossierImportFactory();

        dossierFactory.CreateIncomingDossierAndAddToInboxes(
            subject,
            responsible: currentUserParty,
            logStatement: "Created when pushing user settings",
            receivedDate: DateTime.Now,
            sentDate: DateTime.Now,
            accessType: F2Dossier.AccessTypes.Involved,
            bodyText: msg,
            receivers: receiverGroup.Select(PartyReference.FromEsdhParty).ToList()
        );
      }
    }

    /// <summary>
    /// Returns null when the authority matches the current user's; otherwise it builds full user
    /// info from the given party to impersonate.
    /// </summary>
    private static CurrentUserImpersonator GetImpersonatorForNotification(int authorityId, EsdhParty firstUser)
    {
      if (authorityId == CurrentUserInfo.AuthorityId)
        return null;

      var receiverInfo = EmployeeHandler.GetCompleteUserInfoFromParty(firstUser);
      return new CurrentUserImpersonator(receiverInfo);
    }

    /// <summary>
    /// Row shape for the single UserId column read by GetDocIdsWithTrustCode.
    /// </summary>
    private class UserIdWrapper
    {
      public int UserId { get; set; }
    }
  }
}
