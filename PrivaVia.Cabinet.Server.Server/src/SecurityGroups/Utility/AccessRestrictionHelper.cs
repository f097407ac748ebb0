using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.F2;

namespace PrivaVia.Cabinet.Server.Server.SecurityGroups.Utility
{
  /// <summary> Misc. access restriction helper function.</summary>
  public class AccessRestrictionHelper
    {
      private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

      /// <summary>
      /// Validates if there are any parties without access to the dossier and checks if the user has write
      /// access to the dossier allowing the write access to add the missing parties,
      /// This method will be called until all the missing parties has been enabled and the users selection is 
      /// respected (if already set once)
      /// </summary>
      /// <param name="partiesWithoutAccessArgs"> Wrapper object that holds the mode and md5 checksum </param>
      /// <param name="dossierNodeId"> The ID of the dossier </param>
      /// <param name="errors"> List of error objects from <see cref="PrivaVia.Product.F2.Common.F2Dossier.ValidateAccessRestriction"/> </param>
      /// <param name="uinf"> The acting user </param>
      public static PartiesWithoutAccessResult HandlePartiesWithoutAccess(PartiesWithoutAccessArgs partiesWithoutAccessArgs,
        long dossierNodeId,
        List<ServerAccessRestrictionError> errors,
        UserInfo uinf)
      {
        var errorMessage = PrivaVia.StringUtility.Utility.Join("\n", errors.Select(e => e.Message));
        return HandlePartiesWithoutAccess(partiesWithoutAccessArgs, errorMessage, dossierNodeId, errors, uinf);
      }

      /// <summary>
      /// Validates if there are any parties without access to the dossier and checks if the user has write
      /// access to the dossier allowing the write access to add the missing parties,
      /// This method will be called until all the missing parties has been enabled and the users selection is 
      /// respected (if already set once)
      /// </summary>
      /// <param name="partiesWithoutAccessArgs"> Wrapper object that holds the mode and md5 checksum </param>
      /// <param name="dossierNodeId"> The ID of the dossier </param>
      /// <param name="errors"> List of error objects from <see cref="PrivaVia.Product.F2.Common.F2Dossier.ValidateAccessRestriction"/> </param>
      /// <param name="uinf"> The acting user </param>
      public static PartiesWithoutAccessResult HandlePartiesWithoutAccess(PartiesWithoutAccessArgs partiesWithoutAccessArgs,
                                                                          string errorMessage,
                                                                          long dossierNodeId,
                                                                          List<ServerAccessRestrictionError> errors,
                                                                          UserInfo uinf,
                                                                          bool useConfirmationException = false,
                                                                          bool userConfirmed = false)
      {
        // A null args object is not ignore mode; processing continues and the checksum comparison
        // below fails.
        if (partiesWithoutAccessArgs?.Mode == PartiesWithoutAccessArgs.AccessHandlingModeType.IgnoreAccessRestriction)
          return null;

        // Without write access the parties can only be reported, never added to the restriction.
        if (!AccessHandler.AccessRightWrite(dossierNodeId, uinf))//Checking if the user has write access to the Dossier
        {
          // The caller has already confirmed going ahead without those parties, so nothing more is
          // reported.
          if (userConfirmed)
            return null;
          // Lists at most 20 party names; errors without a party give a null name here.
          var attachedMessage = PrivaVia.StringUtility.Utility.SmartJoin("", "", ", ", errors
            .Take(20)
            .Select(e => e.Party?.Name)
            .ToArray()); //Since the error messages sometimes get quite long (Especially when dealing with units or team) we instead creates a string to show only the parties
          // The ellipsis marks that more than 20 parties were left out of the list.
          if (errors.Count > 20)
            attachedMessage += "...";
          var errorMsg = _("The operation could not be completed, since the following parties cannot access the dossier due to the access restriction:\n\n{0}\n\nYou are not able to add them to the access restriction, since you do not have write access to the dossier.", attachedMessage);
          // The confirmation variant lets the caller ask the user whether to send the chat message
          // anyway.
          if (useConfirmationException)
            throw new UserConfirmationException(
              _("The operation could not be completed, since the following parties cannot access the dossier due to the access restriction:\n\n{0}\n\nYou are not able to add them to the access restriction, since you do not have write access to the dossier. Do you wish to continue and send the chat message even though the aforementioned parties doesn't have access and wont receive the message?", attachedMessage),
              _("Send chat message?"));
          throw new UIApplicationException(errorMsg);
        }
        // The checksum covers only the joined message text, so the same messages in a new order
        // give a different checksum.
        var md5 = MD5.CalculateMD5String(errorMessage);
        // A matching checksum means the user has seen exactly this set of errors and chose a mode
        // for it; any other result asks again.
        if (partiesWithoutAccessArgs != null && md5 == partiesWithoutAccessArgs.ErrorMd5Checksum) // Checking if the list of parties is the same as before,
        {                                                                                            // since this should be called multiple times until no more errors are reported

          // With a matching checksum but any mode other than adding, the method falls through and
          // returns null.
          if (partiesWithoutAccessArgs.Mode ==
            PartiesWithoutAccessArgs.AccessHandlingModeType.AddParties)
          {
            var partiesAddedToAccessRestriction = errors
              .Where(e => e.Party != null)
              .Select(e => e.Party)
              .ToList();
            var impersonationsAddedToAccessRestriction = errors
              .Where(e => e.Impersonation != null)
              .Select(e => e.Impersonation)
              .ToList();

            // The current restriction is read first because the ModifyDossierSecurityGroups action below overwrites
            // it; adding only the new entries would drop the existing ones.
            var accessRestrictions = NodeAccessHandler.GetSecurityGroups(dossierNodeId, false, uinf);
            var nodeAccessAdded = NodeAccessHandler.ConvertPartyListToNodeAccesslist(dossierNodeId, partiesAddedToAccessRestriction, false);
            if (impersonationsAddedToAccessRestriction != null && impersonationsAddedToAccessRestriction.Any())
              nodeAccessAdded.AddRange(NodeAccessHandler.ConvertImpersonationListToNodeAccesslist(dossierNodeId, impersonationsAddedToAccessRestriction));

            accessRestrictions.AddRange(nodeAccessAdded);

            // Runs as the acting user with privilege checks, so the change is applied under that
            // user's rights.
            var result = CurrentUser.Session.Impersonate(new EsdhUserInfo(uinf, RolePrivilegeHandler.HasPrivilege), () =>
              new F2DossierHandler().ApplySecurityGroupChanges(F2Dossier.SecurityGroupActions.ModifyDossierSecurityGroups,
                accessRestrictions,
                dossierNodeId,
                null,
                false,
                out var _,
                false,
                false));

            if (result == null)
              return null;

            // Party access data is cached per node and is stale once the restriction has changed.
            EsdhPartyHandler.NodeAccessChangedSoClearCache(dossierNodeId);

            result.PartiesAddedToAccessRestriction = partiesAddedToAccessRestriction;
            result.NodeAccessAdded = nodeAccessAdded;
            return result;
          }
        }
        else // The list of errors has updated since the previous run
        {
          // The dossier is read only to put its title and document number into the exception.
          var dossier = CurrentUser.Session.Impersonate(new EsdhUserInfo(uinf, RolePrivilegeHandler.HasPrivilege), () => new F2DossierHandler().Read(dossierNodeId, false));
          
          EsdhPartyHandler.NodeAccessChangedSoClearCache(dossierNodeId);
          if (dossier == null)
            throw new AccessDeniedException(_("User with staff id: {0} doesn't have read access to dossier with nodeid: {1}", uinf.StaffId, dossierNodeId),
              _("Either the dossier does not exist or you do not have access to it"),
              false);

          // Carries the new checksum so that the next call can send it back with the chosen mode.
          throw new AccessRestrictionException(errorMessage)
          {
            AccessRestrictionErrors = errors
              .Select(e => e.ToAccessRestrictionError())
              .ToList(),
            ErrorCheckSum = md5,
            DossierTitle = dossier.Title,
            DocumentNumber = dossier.DocumentNumber,
          };
        }

        return null;
      }

      /// <summary>
      /// Checks if the user is part of the access restriction, takes units and team into account.
      /// </summary>
      /// <param name="userDocId"></param>
      /// <param name="staffId"></param>
      /// <param name="authorityId"></param>
      /// <param name="partiesInAccessRestriction"></param>
      /// <returns> True if user is part of the access restriction either by its own DocId, it's staffId or one of the overarching units/team. </returns>
      public static bool IsUserPartOfAccessRestriction(int userDocId, int staffId, int? authorityId,
        List<EsdhParty> partiesInAccessRestriction)
      {
        // An empty restriction means the dossier is unrestricted, so every user counts as part of
        // it.
        var showUser = false;
        if (partiesInAccessRestriction.Count == 0)
          showUser = true;

        //Users
        if (!showUser)
        {
          showUser = partiesInAccessRestriction.Exists(p => p.IsUser && userDocId == p.DocId);
        }

        //Autority
        if (!showUser)
        {
          if (authorityId != null)
            showUser = partiesInAccessRestriction.Any(p => p.IsAuthority && p.DocId == authorityId);
        }

        //SecurityGroup/Unit/Team
        if (!showUser)
        {
          // Security groups, units and teams are resolved together through their access group ids.
          var units = partiesInAccessRestriction.Where(p => p.IsAccessGroup || p.IsOrganizationalUnit || p.IsTeam);
          showUser = IsUserPartOfUnitOrSecurityGroupOrTeam(staffId, units);
        }
        
        return showUser;
      }

      private static bool IsUserPartOfUnitOrSecurityGroupOrTeam(int staffId, IEnumerable<EsdhParty> securityGroupsUnitsOrTeams)
      {
        // Returns early so that no access group lookups are made when nothing needs resolving.
        if (securityGroupsUnitsOrTeams.Count() == 0)
          return false;

        // Parties without a DocId cannot be mapped to an access group and are skipped.
        var accessGroupIds = AccessHandler.GetAccessGroupIdsFromDocIds(securityGroupsUnitsOrTeams.Where(u => u.DocId.HasValue).Select(u => u.DocId.Value).ToList());
        var accessGroupsForUser = AccessHandler.GetAccessGroupIdsForUnitsSecurityGroupsAndTeams(staffId);

        // Any one shared access group is enough for membership.
        foreach (var agId in accessGroupIds.Values)
        {
          if (accessGroupsForUser.Contains(agId))
            return true;
        }

        return false;
      }
    }
}
