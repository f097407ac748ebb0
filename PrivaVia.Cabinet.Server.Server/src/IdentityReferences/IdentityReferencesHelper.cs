/*
 * Turns identity references into concrete values for the current user: a deadline offset becomes a
 * date, user and party references become parties, and any reference maps to its item type. Each
 * party lookup reads the current user from the object container per call and throws
 * MissingResourceException on no match, naming the type through GetEnumFromType. The access group
 * check instead returns true when the group cannot be found.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.IdentityReferences;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Cabinet.Server.Server.Party;
using log4net;
using System;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    /// <summary>
    /// Stateless; every member is static, so results follow whatever user context is active at the
    /// call.
    /// </summary>
    public class IdentityReferencesHelper
    {
        /// <summary>
        /// Returns the day DateOffset days from today at the current time of day; a non-integer
        /// offset throws ValidationException, so a returned value is never null.
        /// </summary>
        public static DateTime? ParseDateTime(IdentityReferenceDeadline dateTime)
        {
            DateTime? date = null;
            int offset;
            // TryParse accepts a sign, so "-2" gives two days back and "7" a week ahead, while
            // text such as "abc" throws.
            if (Int32.TryParse(dateTime.DateOffset, out offset))
                date = DateTime.Now.AddDays(offset);
            else
                throw new ValidationException($"Could not parse the date offset '{dateTime.DateOffset}' from reference '{dateTime.Reference}' (expected an integer)");

            // The day comes from the offset date and the time from a second clock read, so a call
            // at 14:30 with offset "3" gives three days on at about 14:30.
            var timeOfDay = DateTime.Now.TimeOfDay;
            if(date != null)
                date = date.Value.Date + timeOfDay;

            return date;
        }

        /// <summary>
        /// Fetch party by party number
        /// </summary>
        /// <param name="reference">The user identity reference</param>
        /// <returns>The resulting party</returns>
        public static EsdhParty FetchParty(IdentityReferenceUser reference)
        {
            var uInf = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            // Passes the party number and the optional parent party number; a null result means no
            // match and becomes an exception below.
            var party = EsdhPartyHandler.GetNullablePartyFromSearchId(reference.PartyNumber, reference.ParentPartyNumber, uInf);
            if (party == null)
            {
                var errorMsg = $"Could not retrieve the reference of type {IdentityReferenceItemType.User} with party number: {reference.PartyNumber}";
                // The parent is named only when present, e.g. party 12 with parent 5 ends the
                // message with "party number: 12 and parent party number: 5".
                if (reference.ParentPartyNumber.HasValue)
                {
                    errorMsg += $" and parent party number: " +
                        $"{reference.ParentPartyNumber.Value}";
                }
                throw new MissingResourceException(errorMsg);
            }
            return party;
        }

        /// <summary>
        /// Fetch party by party number
        /// </summary>
        /// <param name="reference">The party identity reference</param>
        /// <returns>The resulting party</returns>
        public static EsdhParty FetchParty(IdentityReferenceParty reference)
        {
            var uInf = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            // Unlike the user overload, only the party number is passed.
            var party = EsdhPartyHandler.GetNullablePartyFromSearchId(reference.PartyNumber, uInf);
            if (party == null)
                throw new MissingResourceException($"Could not retrieve the reference of type {GetEnumFromType(reference)} with party number: {reference.PartyNumber}");

            return party;
        }

        /// <summary>
        /// Fetch party by party number (no access check)
        /// </summary>
        /// <param name="reference">The party identity reference</param>
        /// <returns>The resulting party</returns>
        public static EsdhParty FetchPartyWithoutAccessCheck(IdentityReferenceParty reference)
        {
            var uInf = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            // Uses the access group lookup that skips the access check, though it still passes the
            // current user info; a miss throws as in FetchParty.
            var party = EsdhPartyHandler.GetNullableAccessGroupWithoutAccessCheck(reference.PartyNumber, uInf);
            if (party == null)
                throw new MissingResourceException($"Could not retrieve the reference of type {GetEnumFromType(reference)} with party number: {reference.PartyNumber}");

            return party;
        }

        /// <summary>
        /// Indicates whether the current user has access to the access group's access restrictions if they exist
        /// </summary>
        /// <param name="partyNumber">Party number of the access group</param>
        /// <returns>Boolean - true if the user has access, false if not</returns>
        public static bool HasAccessToAccessGroup(int partyNumber)
        {
            var uInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            // The search skips the access check and asks for access groups only, so the access
            // decision is made below.
            var accessGroup = Party.EsdhPartyService.GetNullableAccessGroupWithoutAccessCheck(partyNumber,
                EsdhPartySearchArguments.ResultObjectType.AccessGroups, uInfo);
            // A number that finds no access group yields true, since only an existing group is
            // tested.
            if (accessGroup != null)
            {
                //Check if the user has access to the access group 
                bool hasAccess = RolePrivilegeHandler.HasPrivilege(uInfo, PrivilegeTypeType.SecurityGroupAdministrator) ||
                                AccessHandler.IsUserPartOfAccessRestriction(uInfo.StaffId, new List<EsdhParty> { accessGroup });
                // Access holds for a SecurityGroupAdministrator or a member of the group's access
                // restriction; the membership test runs only for non-administrators because ||
                // short-circuits.
                if (!hasAccess)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Ordered is-tests where the first match wins, so a subclass placed after one of its base
        /// types would report the base type; null and unlisted types give Unknown.
        /// </summary>
        public static IdentityReferenceItemType GetEnumFromType(IdentityReference reference)
        {
            if (reference is IdentityReferenceMe) return IdentityReferenceItemType.Me;
            else if (reference is IdentityReferenceMyUnit) return IdentityReferenceItemType.MyUnit;
            else if (reference is IdentityReferenceDossierSender sender) return IdentityReferenceItemType.DossierSender;
            else if (reference is IdentityReferenceUser) return IdentityReferenceItemType.User;
            else if (reference is IdentityReferenceUnit) return IdentityReferenceItemType.Unit;
            else if (reference is IdentityReferenceTeam) return IdentityReferenceItemType.Team;
            else if (reference is IdentityReferenceDistributionList) return IdentityReferenceItemType.DistributionList;
            else if (reference is IdentityReferenceExternalParty) return IdentityReferenceItemType.ExternalParty;
            else if (reference is IdentityReferenceAccessGroup) return IdentityReferenceItemType.AccessGroup;
            else if (reference is IdentityReferenceKeyword) return IdentityReferenceItemType.Keywords;
            else if (reference is IdentityReferenceJournalPlan) return IdentityReferenceItemType.JournalPlans;
            else if (reference is IdentityReferenceActionCode) return IdentityReferenceItemType.ActionCodes;
            else if (reference is IdentityReferenceDisposalCode) return IdentityReferenceItemType.DisposalCodes;
            else if (reference is IdentityReferenceProgressCode) return IdentityReferenceItemType.ProgressCode;
            else if (reference is IdentityReferenceDeadline) return IdentityReferenceItemType.Deadline;
            else if (reference is IdentityReferenceTaskGuide) return IdentityReferenceItemType.TaskGuide;
            else if (reference is IdentityReferenceTitle) return IdentityReferenceItemType.Title;
            else return IdentityReferenceItemType.Unknown;
        }
    }
}
