/*
 * Filters party lists in memory. One filter keeps a single party type. The other picks a sortable
 * category (case worker, person or unit, responsible unit, external), with optional active and
 * authority checks. The authority check compares against the parent authority of the calling
 * user's organization.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.Members;

namespace PrivaVia.Cabinet.Server.Server {
  public class EsdhPartyHelper {
    static LocalizeFormatDelegate _ = new(FileLocalizer.Default.Localize);

    /// <summary>
    /// Returns a new list without parties that have no type; the input list is not changed.
    /// </summary>
    public static List<EsdhParty> FilterPartiesByPartyType(List<EsdhParty> parties, PartyType type) {
      var filteredParties = parties.FindAll(p => {
        return p.Type != null && p.Type == type;
      });
      return filteredParties;
    }

    /// <summary>
    /// The parent authority id is looked up once, before the switch and even when authorityOnly is
    /// false, and the user's OrganizationId must have a value. Example: an active internal person
    /// passes CaseWorker and PersonOrUnit but not ResponsibleUnit, which needs IsOrganization.
    /// </summary>
    public static List<EsdhParty> FilterPartiesBySortableType(List<EsdhParty> parties, SortablePartyType sortBy, bool authorityOnly, bool activeOnly, UserInfo uinf) {
      List<EsdhParty> filteredParties;
      int? authorityId = EsdhOrganization.GetParentAuthorityOrgId(uinf.OrganizationId.Value);
      switch (sortBy) {
        case SortablePartyType.CaseWorker:
          filteredParties = parties.FindAll(p => {
            return !p.IsOrganization && !p.IsExternal && (!activeOnly || p.PartyActive) && (!authorityOnly || p.IsInternalToAuthority(authorityId));
          });
          break;
        case SortablePartyType.PersonOrUnit:
          filteredParties = parties.FindAll(p => {
            return !p.IsExternal && (!activeOnly || p.PartyActive) && (!authorityOnly || p.IsInternalToAuthority(authorityId));
          });
          break;
        case SortablePartyType.ResponsibleUnit:
          filteredParties = parties.FindAll(p => {
            return p.IsOrganization && !p.IsExternal && (!activeOnly || p.PartyActive) && (!authorityOnly || p.IsInternalToAuthority(authorityId));
          });
          break;
        case SortablePartyType.External:
          // External parties belong to no authority, so authorityOnly does not narrow them.
          filteredParties = parties.FindAll(p => {
            return p.IsExternal && (!activeOnly || p.PartyActive);
          });
          break;

        default:
          // Any other SortablePartyType value raises ArgumentException with a localized message
          // naming that value.
          throw new ArgumentException(_("Sorting for type {0} is not supported yet!", sortBy));
      }
      return filteredParties;
    }
  }
}
