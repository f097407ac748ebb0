/*
 * Converts between the values that scripts read and write and the server's own dossier, case,
 * party and enum objects, then writes script changes back. Party references go through
 * GetEsdhPartyFromReference, and enum references, codes and progress codes become enum item ids or
 * items. UpdateDossier and UpdateCase act only on result properties flagged dirty. Unless
 * ClearExisting is set, they append new entries after the stored ones, and they send most changes
 * in one handler or service call. Lookup failures are mostly collected as text and added to the
 * ScriptExecutionResult, while unknown status, access or document type strings raise
 * ValidationException. The read helpers at the end fetch parties, keywords, documents and dossier
 * text for a node id, using the current user info resolved from the object container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Scripting.Exceptions;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Documents;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.NodeNavigation;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.ProgressCodes;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Castle;
using PrivaVia.EncodingTools;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.Scripting.Interface;
using PrivaVia.F2.Scripting.Interface.Lists;
using PrivaVia.F2.Scripting.Interface.Lists.Actions;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.ProgressCodes;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.UserInteraction;
using PrivaVia.Utility;
using PrivaVia.Values;
using log4net;

namespace PrivaVia.Cabinet.Server.Scripting
{
    /// <summary>
    /// Methods for converting values used for script execution which are used by both F2 and Rider
    /// </summary>
    public static class NeutralScriptValueConverters
    {
        /// <summary>
        /// Used by GetAccessRestrictionsFromPartyGroupReferences to log the exception behind a
        /// failed access conversion, and by GetSecurityGroupAction to warn when a requested inherit
        /// flag is overridden.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(NeutralScriptValueConverters));
        /// <summary>
        /// Shorthand for FileLocalizer.Default.Localize. Every call site passes a message with
        /// {0}-style placeholders followed by the values that fill them, so the same underscore
        /// call both localizes and formats.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Converts back to API Case.
        /// </summary>
        public static ScriptCase CreateCase(IValue<long?> nodeId, IValue<F2Case> f2case, bool isWritable, bool isImported, RecordScopeSpecifier recordScopeSpecifier, IValue<InfoFieldsDefinition> optionalInfoFields = null)
        {
            // When no info fields are supplied, a lazy value looks them up from the case's node id
            // on first read. Neither the info field lookup nor the read of f2case.Value happens
            // for callers that never touch the info fields.
            var infoFields = optionalInfoFields ?? Value.Lazy(() => new TaskGuideFieldsService().GetInfoFieldsFromCaseNodeId(f2case.Value.NodeId));

            return new ScriptCase(nodeId, f2case, isWritable, isImported, recordScopeSpecifier, infoFields);
        }

        public static EnumTypeItem GetEnumTypeItemFromId(int? id)
        {
            var eh = new EnumTypeItemsHandler();
            // A null id returns null without creating a lookup; otherwise the item is fetched
            // localized, with false passed unchanged to the handler.
            return id.HasValue ? eh.GetItemByIdLocalized(id.Value, false) : null;
        }

        #region Party

        /// <summary>
        /// Get a party for the specified authority.
        /// </summary>
        /// <param name="reference">Reference to party. If this is null, null is returned.</param>
        /// <param name="canUseOtherAuthorities">Indicates whether authorities other than the current authority can be used.</param>
        /// <param name="notFoundDetails">Description of why the party could not be found, or null.</param>
        /// <returns>EsdhParty extended with RegistryParty if search was successful, otherwise null.</returns>
        private static EsdhParty GetEsdhPartyFromReference(IBasePartyReferenceResult reference, bool canUseOtherAuthorities, out string notFoundDetails)
        {
            // The user context is resolved once, before the null check, and shared by every branch
            // below; the Me and MyUnit branches rely on it entirely, and the others pass its
            // CurrentUserInfo to the party handler.
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            // notFoundDetails stays null unless a branch fails to resolve its party. A reference
            // whose Kind matches no branch therefore returns null with null details, which callers
            // treat as a missing party with no reason text.
            notFoundDetails = null;
            EsdhParty party = null;

            if (reference == null)
                return null;

            // Organization references are resolved by party number plus organization number. A
            // party that exists but is inactive is discarded and reported the same way as one that
            // does not exist, so callers only ever receive active parties from this branch.
            if (reference.Kind == ReferenceKind.Organization)
            {
                party = PartyReference.FromPartyNumber(reference.PartyNo.Value, reference.OrganizationNo, PartyReference.PartyReferenceKind.WithOrganization).GetEsdhParty();

                if (party == null || !party.PartyActive)
                {
                    party = null;
                    notFoundDetails = _("PartyNo: {0}, OrganizationNo: {1} does not match any active party", reference.PartyNo.Value, reference.OrganizationNo);
                }
            }
            else if (reference.Kind == ReferenceKind.Me)
            {
                // Me resolves to the current user as a party, built from the user's organization
                // id, user id and user info; it needs no data from the reference itself.
                party = EsdhPartyHandler.GetUserAsEsdhParty(currentUserInfo.CurrentUserInfo.OrganizationId, currentUserInfo.CurrentUserId, currentUserInfo.CurrentUserInfo);

                if (party == null)
                {
                    notFoundDetails = "User not found";
                }
            }
            else if (reference.Kind == ReferenceKind.MyUnit)
            {
                // MyUnit uses the current user's organization; a user whose OrganizationId is null
                // gets no lookup at all and the fixed message "User has no organization".
                party = currentUserInfo.CurrentUserInfo.OrganizationId != null ? EsdhPartyHandler.GetOrganizationAsEsdhParty(currentUserInfo.CurrentUserInfo.OrganizationId.Value, currentUserInfo.CurrentUserInfo) : null;

                if (party == null)
                {
                    notFoundDetails = "User has no organization";
                }
            }
            else if (reference.Kind == ReferenceKind.User)
            {
                // User references are resolved by login name, optionally narrowed by organization
                // number. The failure message includes the organization number only when the
                // reference carried one.
                party = EsdhPartyHandler.GetPartyFromLogin(reference.UserName, reference.OrganizationNo, currentUserInfo.CurrentUserInfo);

                if (party == null)
                {
                    if (reference.OrganizationNo == null)
                        notFoundDetails = _("User: '{0}' does not match an active user", reference.UserName);
                    else
                        notFoundDetails = _("User: '{0}, OrganizationNo: {1}' does not match an active user", reference.UserName, reference.OrganizationNo.Value);
                }
            }
            else if (reference.Kind == ReferenceKind.Party)
            {
                // Party references look up an organization by name that is flagged as neither a
                // contact group nor an access group, which keeps distribution lists and security
                // groups out of this kind.
                var args = new OrganizationTypeArgs
                {
                    IsContactGroup = false,
                    IsAccessGroup = false,
                };
                
                // Only MissingResourceException is converted into notFoundDetails, prefixed with
                // the kind; party stays null. Any other exception from the name lookup propagates
                // to the caller.
                try
                {
                    party = EsdhPartyHandler.GetFromOrganizationByNameAndTypeAsEsdhParty(reference.OrganizationName, args, currentUserInfo.CurrentUserInfo, !canUseOtherAuthorities);
                }
                catch (MissingResourceException e)
                {
                    notFoundDetails = _("Organization: {0}", e.Message);
                }
            }
            else if (reference.Kind == ReferenceKind.DistributionList)
            {
                // Same name lookup as the Party kind, but with IsContactGroup set; IsAccessGroup
                // is left at its default value.
                var args = new OrganizationTypeArgs
                {
                    IsContactGroup = true
                };
                
                try
                {
                    party = EsdhPartyHandler.GetFromOrganizationByNameAndTypeAsEsdhParty(reference.DistributionListName, args, currentUserInfo.CurrentUserInfo, !canUseOtherAuthorities);
                }
                catch (MissingResourceException e)
                {
                    notFoundDetails = _("Distributionlist: {0}", e.Message);
                }
            }
            else if (reference.Kind == ReferenceKind.CPR)
            {
                // A CPR reference is matched together with its CVRP value. In the failure message
                // the CVRP is appended in brackets only when non-empty: CPR "X" with CVRP "Y"
                // gives 'X[Y]', while an empty CVRP gives just 'X'.
                party = EsdhPartyHandler.GetPartyFromCVRCPR(reference.CPR, reference.CVRP, currentUserInfo.CurrentUserInfo);

                if (party == null)
                {
                    var cvrp = String.IsNullOrEmpty(reference.CVRP) ? "" : "[" + reference.CVRP + "]";
                    notFoundDetails = _("CPR/CVR: '{0}{1}' does not uniquely match an external party", reference.CPR, cvrp);
                }
            }
            else if (reference.Kind == ReferenceKind.SecurityGroup)
            {
                // Security group references use the same name lookup with IsAccessGroup set, so
                // the name is searched among access groups.
                var args = new OrganizationTypeArgs
                {
                    IsAccessGroup = true
                };
                
                try
                {
                    party = EsdhPartyHandler.GetFromOrganizationByNameAndTypeAsEsdhParty(reference.SecurityGroupName, args, currentUserInfo.CurrentUserInfo, !canUseOtherAuthorities);
                }
                catch (MissingResourceException e)
                {
                    notFoundDetails = _("SecurityGroup: {0}", e.Message);
                }
            }
            else if (reference.Kind == ReferenceKind.Party)
            {
                var esdhParty = (EsdhParty)reference.EsdhParty;
                var list = new List<UserReference> { new UserReference(esdhParty.DocId.Value, esdhParty.MembershipId) };

                party = EsdhPartyHandler.GetParties<UserReference>(list, currentUserInfo.CurrentUserInfo).FirstOrDefault();
            }

            return party;
        }

        /// <summary>
        /// Get a party for the specified authority and add type, if specified.
        /// </summary>
        /// <param name="reference">Reference to party.</param>
        /// <param name="canUseOtherAuthorities">Indicates whether authorities other than the current authority can be used.</param>
        /// <param name="notFoundDetails">Description of why the party could not be found, or null.</param>
        /// <returns>EsdhParty extended with RegistryParty if search was successful, otherwise null.</returns>
        public static EsdhParty GetEsdhPartyFromPartyReference(IPartyReferenceResult reference, bool canUseOtherAuthorities, out string notFoundDetails)
        {
            // Resolves the party first; the party type is applied afterwards only to a party that
            // was actually found.
            var party = GetEsdhPartyFromReference(reference, canUseOtherAuthorities, out notFoundDetails);

            // The party type is looked up in the "DossierPartyType" enum type with clearing
            // disallowed, and throwOnMissing keeps its default of true, so an unknown type code
            // can end the call with a ValidationException.
            if (reference.PartyType != null && party != null)
                party.DossierPartyTypeId = GetEnumTypeItemIdFromEnum(reference.PartyType, "DossierPartyType", false);

            return party;
        }

        public static List<EsdhParty> GetPartiesFromPartyReferences(IEnumerable<IPartyReferenceResult> partyRefs, bool canUseOtherAuthorities, out string notFoundDetails)
        {
            // All-or-nothing: a single unresolved reference makes the method return null, but the
            // loop still visits every reference so that notFoundDetails lists each failure.
            // Example: three references where the second fails give null plus one reason; all
            // three resolving give a list of three.
            var partyList = new List<EsdhParty>();
            var notFoundList = new List<string>();
            var missing = false;

            foreach (var partyRef in partyRefs.DefaultEmpty())
            {
                string reason;
                var party = GetEsdhPartyFromPartyReference(partyRef, canUseOtherAuthorities, out reason);

                // A reason is recorded independently of the party test below, so every message a
                // lookup produced ends up in the joined text.
                if (reason != null)
                    notFoundList.Add(reason);

                if (party == null)
                {
                    missing = true;
                    continue;
                }

                partyList.Add(party);
            }

            // On success notFoundList is empty and string.Join returns an empty string, so
            // notFoundDetails is "" rather than null. Several failures are joined with ". ", for
            // example "A. B".
            notFoundDetails = string.Join(". ", notFoundList);
            return missing ? null : partyList;
        }

        public static List<NodeAccess> GetAccessRestrictionsFromPartyGroupReferences(long nodeId, IEnumerable<IPartyGroupReferenceResult> accessRestrictionRefs, out string notFoundDetails)
        {
            // Follows the same all-or-nothing pattern as GetPartiesFromPartyReferences, but always
            // disallows other authorities and converts each resolved party into a NodeAccess entry
            // for nodeId.
            var partyList = new List<NodeAccess>();
            var notFoundList = new List<string>();
            var missing = false;

            foreach (var partyRef in accessRestrictionRefs.DefaultEmpty())
            {
                string reason;
                var party = GetEsdhPartyFromReference(partyRef, false, out reason);

                if (reason != null)
                    notFoundList.Add(reason);

                if (party == null)
                {
                    missing = true;
                    continue;
                }

                NodeAccess restriction;

                // A conversion failure is logged with the reference kind and then replaced by a
                // localized ValidationException. This aborts the whole call instead of being
                // collected in notFoundDetails the way lookup failures are.
                try
                {
                    restriction = NodeAccessHandler.ConvertEsdhPartyToNodeAccess(nodeId, party, false);
                }
                catch (Exception e)
                {
                    Logger.Error($"Bad use of partygroup reference, kind = {(partyRef == null ? "<null>" : partyRef.Kind.ToString())}", e);
                    throw new ValidationException(_("Could not set access restrictions (see client log)"));
                }

                partyList.Add(restriction);
            }

            notFoundDetails = string.Join(". ", notFoundList);
            return missing ? null : partyList;
        }

        #endregion

        #region Dossier

        public static string ConvertStatusToString(DossierStatusTypes status)
        {
            // Only InProgress maps to "InProgress"; every other status value, not just Closed, is
            // reported as "Closed".
            return status == DossierStatusTypes.InProgress ? "InProgress" : "Closed";
        }

        private static DossierStatusTypes ConvertStringToStatus(string status)
        {
            // Case-sensitive inverse of ConvertStatusToString. A null or differently cased string
            // such as "closed" reaches the default branch and throws a ValidationException that
            // names the allowed values.
            switch (status)
            {
                case "InProgress":
                    return DossierStatusTypes.InProgress;

                case "Closed":
                    return DossierStatusTypes.Closed;

                default:
                    throw new ValidationException($"Cannot convert value '{status}' to dossier status. Allowed values are 'InProgress' and 'Closed'.");
            }
        }

        public static string ConvertAccessToString(F2Dossier.AccessTypes access)
        {
            // Involved and Unit have their own names; every other access value, including All, is
            // reported as "All".
            switch (access)
            {
                case F2Dossier.AccessTypes.Involved:
                    return "Involved";

                case F2Dossier.AccessTypes.Unit:
                    return "Unit";

                default:
                    return "All";
            }
        }

        private static F2Dossier.AccessTypes ConvertStringToAccess(string access)
        {
            // Case-sensitive inverse of ConvertAccessToString. A null string also falls to the
            // default branch and throws.
            switch (access)
            {
                case "Involved":
                    return F2Dossier.AccessTypes.Involved;

                case "Unit":
                    return F2Dossier.AccessTypes.Unit;

                case "All":
                    return F2Dossier.AccessTypes.All;

                default:
                    throw new ValidationException($"Cannot convert value '{access}' to dossier access. Allowed values are 'Involved', 'Unit' and 'All'.");
            }
        }

        public static string ConvertDocumentTypeToString(F2Dossier.DocumentTypes documentType)
        {
            // Inbound and Outbound have their own names; every other document type maps to
            // "Internal".
            switch (documentType)
            {
                case F2Dossier.DocumentTypes.Inbound:
                    return "Inbound";

                case F2Dossier.DocumentTypes.Outbound:
                    return "Outbound";

                default:
                    return "Internal";
            }
        }

        private static F2Dossier.DocumentTypes ConvertStringToDocumentType(string documentType)
        {
            // Case-sensitive inverse of ConvertDocumentTypeToString; any other string, null
            // included, throws a ValidationException.
            switch (documentType)
            {
                case "Inbound":
                    return F2Dossier.DocumentTypes.Inbound;

                case "Outbound":
                    return F2Dossier.DocumentTypes.Outbound;

                case "Internal":
                    return F2Dossier.DocumentTypes.Internal;

                default:
                    throw new ValidationException($"Cannot convert value '{documentType}' to document type. Allowed values are 'Inbound', 'Outbound' and 'Internal'.");
            }
        }

        /// <summary>
        /// Returns node navigation of specified dossier/case
        /// </summary>
        /// <param name="nodeId">Node id</param>
        /// <returns>Node navigation</returns>
        public static string GetNavigation(long nodeId)
        {
            var taskManagementService = new TaskManagementService();

            // The stored navigation for the node is returned as an item key, the same form
            // UpdateNavigation accepts, so a script can read a value and write it back unchanged.
            return taskManagementService.GetNavigationItemKeyFromNodeId(nodeId);
        }

        /// <summary>
        /// Sets or clears node navigation of specified dossier/case with validation.
        /// </summary>
        /// <param name="nodeId">Node id</param>
        /// <param name="itemKey">Navigation item key, or null/blank to clear</param>
        private static void UpdateNavigation(long nodeId, string itemKey)
        {
            var handler = new NodeNavigationHandler();

            // A null, empty or whitespace-only key deletes the node's navigation. Any other key is
            // first turned into a URL by TaskManagementService, and that URL is what gets stored.
            if (string.IsNullOrWhiteSpace(itemKey))
            {
                handler.Delete(nodeId, true);
            }
            else
            {
                var taskManagementService = new TaskManagementService();
                
                handler.Put(nodeId, taskManagementService.CreateNavigationUrlFromItemKey(itemKey));
            }
        }

        #endregion

        #region Case & Dossier Shared

        /// <summary>
        /// Two paths. A reference that is an IEnumResult uses its Id directly, with no lookup, so
        /// enumTypeId, allowClearing and throwOnMissing are ignored. The Id is formatted as text
        /// and parsed as Int32, so text that is not a valid Int32, such as 3000000000, yields null
        /// rather than an error. Other references, null included, go to GetEnumTypeItemFromEnum.
        /// </summary>
        public static int? GetEnumTypeItemIdFromEnum(IEnumReferenceResult e, string enumTypeId, bool allowClearing, bool throwOnMissing = true)
        {
            var typedEnumResult = e as IEnumResult;
            if (typedEnumResult != null)
            {
                var id = typedEnumResult.Id;
                if (!id.HasValue)
                    return null;
                int returnId;
                if (Int32.TryParse(id.Value.ToString(), out returnId))
                    return returnId;
                return null;
            }
            
            return GetEnumTypeItemFromEnum(e, enumTypeId, allowClearing, throwOnMissing)?.Id;
        }

        private static EnumTypeItem GetEnumTypeItemFromEnum(IEnumReferenceResult e, string enumTypeId, bool allowClearing, bool throwOnMissing = true)
        {
            // A null reference returns null on every path, so callers can pass an unset script
            // value straight through.
            if (e == null)
                return null;

            // Same Int32 parse as in GetEnumTypeItemIdFromEnum, but here the parsed id is used to
            // fetch the full localized item, so callers get more than the id.
            var typedEnumResult = e as IEnumResult;
            if (typedEnumResult != null)
            {
                var identifier = typedEnumResult.Id;
                if (!identifier.HasValue)
                    return null;
                int returnId;
                if (Int32.TryParse(identifier.Value.ToString(), out returnId))
                {
                    var eh = new EnumTypeItemsHandler();
                    return eh.GetItemByIdLocalized(returnId, false);
                }
                return null;
            }

            // Code-based references: a null code always returns null, and an empty code returns
            // null only when allowClearing is set. Without allowClearing, "" is passed on to the
            // abbreviation lookup like any other text.
            var abbreviation = e.Code;

            if (abbreviation == null)
                return null;

            if (allowClearing && abbreviation == "")
                return null;

            var enumItemsHandler = new EnumTypeItemsHandler();
            // throwOnMissing is also passed to the handler. The check below throws a
            // ValidationException whenever the result is null and throwOnMissing is true, and with
            // false a missing item is returned as null. The single & on two bools evaluates both
            // sides but gives the same truth value as &&.
            var enumTypeItem = enumItemsHandler.GetEnumItemFromAbbreviation(enumTypeId, abbreviation, true, throwOnMissing);
			
            if(enumTypeItem == null & throwOnMissing)
                throw new ValidationException($"Cannot convert '{abbreviation}' to a valid value.");

            return enumTypeItem;
        }

        public static List<int> GetEnumTypeItemIdsFromActionCode(IEnumerable<IEnumReferenceResult> e, out string notFoundDetails, bool throwOnMissing = true)
        {
            // Resolves action codes with clearing disallowed, all-or-nothing: if any reference has
            // no id, null is returned and each miss adds a message naming its code. If
            // throwOnMissing is true, the first unknown code throws instead.
            var notFoundList = new List<string>();
            var missing = false;
            var list = new List<int>();

            foreach (var a in e.DefaultEmpty())
            {
                var id = GetEnumTypeItemIdFromEnum(a, EnumTypeConstants.ActionCodeEnumTypeId, false, throwOnMissing);
                if (!id.HasValue)
                {
                    notFoundList.Add(_("No action code with abbreviation '{0}' found in F2", a.Code));
                    missing = true;
                    continue;
                }

                list.Add(id.Value);
            }

            // On success the joined text is an empty string, matching the other list converters.
            notFoundDetails = string.Join(". ", notFoundList);
            return missing ? null : list;
        }

        public static List<int> GetEnumTypeItemIdsFromActionCode(IEnumReferenceResult e, out string notFoundDetails, bool throwOnMissing = true)
        {
            // Single-reference overload. Clearing is allowed, so a null reference, an empty code
            // or an unresolved code with throwOnMissing false all give an empty list. One resolved
            // id gives a one-element list, and notFoundDetails is always null here.
            var id = GetEnumTypeItemIdFromEnum(e, EnumTypeConstants.ActionCodeEnumTypeId, true, throwOnMissing);
            notFoundDetails = null;

            return id == null ? new List<int>() : new List<int>(new[] { id.Value });
        }

        public static long? ConvertStringToProgressCode(string code)
        {
            // A null or empty code returns null, which clears the progress code. A match on
            // external id wins first. Otherwise the code must match exactly one active progress
            // code: none or two or more throw a ValidationException. For example, a string shared
            // by two codes fails even if one of them would fit.
            if (code == null || code == "")
                return null;

            var pch = new ProgressCodeHandler();

            var bexternal = pch.GetByExternalID(code, false);
            if (bexternal != null)
            {
                return bexternal.Id;
            }

            var progressCodes = pch.GetByCode(code, false);

            if (progressCodes == null || progressCodes.Count < 1)
                throw new ValidationException(string.Format("No active progress code found for the string '{0}'.", code));

            if (progressCodes.Count > 1)
                throw new ValidationException(string.Format("More than one progress code was found for the string '{0}'.", code));

            return progressCodes.First().Id;
        }

        public static List<KeyWord> GetKeywordsFromEnums(IEnumerable<IEnumReferenceResult> keywordEnumReferences, out string notFoundDetails, bool throwOnMissing = true)
        {
            // A null sequence gives an empty list with null details, while a non-null sequence is
            // resolved all-or-nothing. Each resolved item is wrapped in a KeyWord with an empty
            // string as its second argument.
            if (keywordEnumReferences != null)
            {
                var notFoundList = new List<string>();
                var missing = false;

                var keytis = new List<EnumTypeItem>();

                foreach (var er in keywordEnumReferences)
                {
                    string reason;
                    // Only the reference's Code is used here, so an IEnumResult's Id is not
                    // consulted, unlike in GetEnumTypeItemFromEnum.
                    var keti = GetEnumTypeItemFromCode(er.Code, EnumTypeConstants.KeywordEnumTypeId, out reason, throwOnMissing);
                    if (keti == null)
                    {
                        notFoundList.Add(reason);
                        missing = true;
                    }
                    else
                        keytis.Add(keti);
                }

                notFoundDetails = string.Join(". ", notFoundList);
                return missing ? null : keytis.Select(keti => new KeyWord(keti, "")).ToList();
            }
            else
            {
                notFoundDetails = null;
                return new List<KeyWord>();
            }
        }

        private static EnumTypeItem GetEnumTypeItemFromCode(string code, string enumTypeId, out string notFoundDetails, bool throwOnMissing = true)
        {
            var eth = new EnumTypeItemsHandler();

            // External id is tried first and abbreviation second, both within the given enum type.
            // The abbreviation lookup receives throwOnMissing as well, so with true it may throw
            // before the check below runs.
            var keti = eth.GetItemByExternalId(enumTypeId, code, true) ?? 
                       eth.GetEnumItemFromAbbreviation(enumTypeId, code, true, throwOnMissing);

            // With throwOnMissing true a miss becomes a ValidationException; with false the same
            // localized message is returned through notFoundDetails and the item is null.
            if (keti == null)
            {
                var message = _("Code='{0}' not found for enum item of type '{1}'", code, enumTypeId);
                if (throwOnMissing)
                    throw new ValidationException(message);
                notFoundDetails = message;
            }
            else
                notFoundDetails = null;
            return keti;
        }

        public static VarCalculationEnvironment CalculateCaseVariables(F2Case f2case)
        {
            // A null case gives null instead of an empty environment. The boolean flags are passed
            // positionally to GetAllVarValuesWithEnvironment and are interpreted by that service.
            if (f2case == null)
                return null;

            var service = new TaskManagementService();

            return service.GetAllVarValuesWithEnvironment(f2case, null, null, false, false, true, true, false);
        }

        public static void UpdateExtensionData(long nodeId, NodeTypes nodeType, Hashtable extensionData)
        {
            // A null table is a no-op. Keys are stored by their ToString text and null keys are
            // skipped. Keys that render the same overwrite one another, so an int key 1 and a
            // string key "1" end up as one entry holding whichever value came last. The node type
            // is passed as its integer value.
            if (extensionData == null)
                return;

            var handler = new ExtensionDataHandler();
            var wrapper = new Dictionary<string, object>();
            foreach (DictionaryEntry entry in extensionData)
                if (entry.Key != null)
                    wrapper[entry.Key.ToString()] = entry.Value;
            handler.CreateOrUpdateStandardDictionary((int)nodeType, nodeId, wrapper);
        }

        public static void UpdateCaseFieldData(long caseNodeId, IReadOnlyDictionary<object, object> fieldData, F2ValueConverterArgs args, ExtensionRecordService.FieldAccessValidatorBase fieldAccessValidator)
        {
            // A null dictionary is a no-op. The info field definition is wrapped in Lazy so that
            // it is loaded only if at least one value is a list.
            if (fieldData == null)
                return;
            var taskGuideFieldsService = new TaskGuideFieldsService();
            var infoFields = new Lazy<InfoFieldsDefinition>(() =>
            {
                var fields = taskGuideFieldsService.GetInfoFieldsFromCaseNodeId(caseNodeId);
                return fields;
            });
            
            var ers = new ExtensionRecordService();
            // A case without an extension record cannot take field data, so a
            // MissingResourceException is thrown before any value is written.
            var extensionRecord = ers.GetCaseInfo(caseNodeId)?.Record;
            if (extensionRecord == null)
                throw new MissingResourceException("Case field data is missing.");

            List<ExtensionListUpdateArgs.ListAction> listActions = new List<ExtensionListUpdateArgs.ListAction>();

            // Plain values are written into the record under their key's text, and list values are
            // converted into actions. Nothing is saved until the single SaveFieldsAndVariables
            // call below, which stores the record and the list actions together and applies the
            // given field access validator.
            foreach (var kvp in fieldData)
            {
                var listValue = kvp.Value as IListResult;
                if (listValue != null)
                {
                    listActions.AddRange(GetListActions(kvp.Key.ToString(), listValue, infoFields));
                }
                else
                {
                    extensionRecord[kvp.Key.ToString()] = kvp.Value;
                }
            }

            taskGuideFieldsService.SaveFieldsAndVariables(caseNodeId, extensionRecord, listActions, fieldAccessValidator);
        }

        public static List<ExtensionListUpdateArgs.ListAction> GetListActions(string listFieldName, IListResult listFieldValue, Lazy<InfoFieldsDefinition> infoFields)
        {
            // The default record for the list is built only when the first append action asks for
            // it, and is then shared by all appends. Delete actions keep their id, update actions
            // keep the row id, and append actions get a fresh Guid. Action types other than these
            // three are ignored, and the resulting actions keep the script's order.
            var defaultAppendRecord = new Lazy<IDictionary<string, object>>(() => InfoFieldsDefinition.GetDefaultRecord(listFieldName, infoFields.Value));
            var result = new List<ExtensionListUpdateArgs.ListAction>();

            foreach (var action in listFieldValue.Actions)
            {
                var deleteAction = action as IDeleteActionResult;
                if (deleteAction != null)
                {
                    result.Add(new ExtensionListUpdateArgs.DeleteAction
                    {
                        Id = deleteAction.Id
                    });
                    continue;
                }

                var updateAction = action as IUpdateActionResult;
                if (updateAction != null)
                {
                    result.Add(new ExtensionListUpdateArgs.UpdateAction
                    {
                        Row = CreateRow(updateAction.Id, updateAction.Record, listFieldName, infoFields)
                    });
                    continue;
                }

                var appendAction = action as IAppendActionResult;
                if (appendAction != null)
                {
                    result.Add(new ExtensionListUpdateArgs.AppendAction(listFieldName, CreateRow(Guid.NewGuid(), appendAction.Record, listFieldName, infoFields), defaultAppendRecord.Value));
                }
            }

            return result;
        }

        private static ExtensionRow CreateRow(Guid id, IReadOnlyDictionary<object, object> fields, string listFieldName, Lazy<InfoFieldsDefinition> infoFields)
        {
            var row = new ExtensionRow(id);
            foreach (var fieldInfo in fields)
            {
                var name = fieldInfo.Key.ToString();
                var infoField = new Lazy<InfoFieldDefinition>(() =>
                {
                    var member = infoFields.Value.GetRecordTypeFromListName(listFieldName, false)
                    ?.Members?.FirstOrDefault(m => m.Name == name);

                    return member;
                });

                // Every field is copied under the text of its key, so non-string keys coming from
                // a script still address columns by name.
                row[name] = fieldInfo.Value;
            }
            return row;
        }

        private static ExtensionField CreateField(string key, object value)
        {
            return new ExtensionField
            {
                Name = key,
                Value = value
            };
        }

        public static void UpdateDossier(F2Dossier dossier, IDossierResult dossierResult, ScriptExecutionResult result)
        {
            string notFoundDetails;

            // Resolved once and used for all reads of existing parties, keywords and security
            // groups below.
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

            var dh = new F2DossierHandler();
            // args starts from the dossier as passed. Whenever the dossier is re-read,
            // args.Dossier is replaced as well, so the final Update works on the latest stored
            // state.
            var args = new F2DossierHandler.UpdateDossierArgs(dossier);

            var accessLevelResult = dossierResult.AccessLevel;
            // Lazy, so the string conversion and its possible ValidationException run only when
            // the access level is actually needed: when it is dirty, or when an empty responsible
            // list must be checked against Unit access.
            var newAccessLevel = Lazy.New(() => ConvertStringToAccess(accessLevelResult.New));

            // Switching to Unit access on a dossier that has no responsible unit first makes the
            // current user responsible. A failure there is recorded, but the dossier is re-read
            // either way so later steps see what was actually stored.
            if (accessLevelResult.IsDirty && newAccessLevel.Value == F2Dossier.AccessTypes.Unit && dossier.ResponsibleUnitId == null)
            {
                var ph = PartyReference.FromUserInfo(currentUserInfo).GetEsdhParty();
                try
                {
                    EsdhPartyHandler.SetResponsible(dossier, ph, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, currentUserInfo);
                }
                catch (Exception e)
                {
                    result.AddError(e);
                }

                dossier = dh.Read(dossier.NodeId);
                args.Dossier = dossier;
            }

            var senderResult = dossierResult.Sender;
            List<EsdhParty> senders = null;
            if (senderResult.IsDirty)
            {
                // Senders are restricted to the current authority, and only the first resolved
                // sender is used when the update args are filled in.
                senders = GetPartiesFromPartyReferences(senderResult.New, false, out notFoundDetails);

                if (senders == null)
                {
                    result.AddError(_("Unable to assign sender to dossier '{0}' (Id: {1}). Reason: {2}.", dossier.Title, dossier.DocumentNumber, notFoundDetails));
                }
            }

            var receiversResult = dossierResult.Receivers;
            List<EsdhParty> receiverList = null;
            if (receiversResult.IsDirty)
            {
                // Receivers may come from other authorities. Unless ClearExisting is set, stored
                // receivers come first and new ones follow, without duplicate removal: stored [A,
                // B] plus new [C] gives [A, B, C]. If nothing is stored, the new list is used as
                // is.
                receiverList = GetPartiesFromPartyReferences(receiversResult.New, true, out notFoundDetails);

                if (receiverList == null)
                {
                    result.AddError(_("Unable to assign receiver to dossier '{0}' (Id: {1}). Reason: {2}.", dossier.Title, dossier.DocumentNumber, notFoundDetails));
                }
                else
                {
                    if (!receiversResult.ClearExisting)
                    {
                        var existing = EsdhPartyHandler.GetReceivers(dossier.NodeId, currentUserInfo);
                        if (existing != null && existing.Count > 0)
                        {
                            existing.AddRange(receiverList);
                            receiverList = existing;
                        }
                    }
                }
            }

            var ccReceiversResult = dossierResult.CcReceivers;
            List<EsdhParty> ccReceiverList = null;
            if (ccReceiversResult.IsDirty)
            {
                // Same merge rule as for receivers, applied to the cc list.
                ccReceiverList = GetPartiesFromPartyReferences(ccReceiversResult.New, true, out notFoundDetails);

                if (ccReceiverList == null)
                {
                    result.AddError(_("Unable to assign cc-receiver to dossier '{0}' (Id: {1}). Reason: {2}.", dossier.Title, dossier.DocumentNumber, notFoundDetails));
                }
                else
                {
                    if (!ccReceiversResult.ClearExisting)
                    {
                        var existing = EsdhPartyHandler.GetCCList(dossier.NodeId, currentUserInfo);
                        if (existing != null && existing.Count > 0)
                        {
                            existing.AddRange(ccReceiverList);
                            ccReceiverList = existing;
                        }
                    }
                }
            }
            
            var bccReceiversResult = dossierResult.BccReceivers;
            List<EsdhParty> bccReceiverList = null;
            if (bccReceiversResult.IsDirty)
            {
                // Same merge rule as for receivers, applied to the bcc list.
                bccReceiverList = GetPartiesFromPartyReferences(bccReceiversResult.New, true, out notFoundDetails);

                if (bccReceiverList == null)
                {
                    result.AddError(_("Unable to assign bcc-receiver to dossier '{0}' (Id: {1}). Reason: {2}.", dossier.Title, dossier.DocumentNumber, notFoundDetails));
                }
                else
                {
                    if (!bccReceiversResult.ClearExisting)
                    {
                        var existing = EsdhPartyHandler.GetBccList(dossier.NodeId, currentUserInfo);
                        if (existing != null && existing.Count > 0)
                        {
                            existing.AddRange(bccReceiverList);
                            bccReceiverList = existing;
                        }
                    }
                }
            }

#pragma warning disable 618
            var supplementaryCaseWorkersResult = dossierResult.SupplementaryCaseWorkers;
            var supplementaryUnitsResult = dossierResult.DEPRECATEDSupplementaryUnits;
            List<EsdhParty> supplementaryPartyList = null;
            // Case workers and the older separate units input feed one combined list. Unlike the
            // other party slots, a failed lookup here adds an error but keeps whatever the other
            // input resolved, so a partial list can still be applied.
            if (supplementaryCaseWorkersResult.IsDirty || supplementaryUnitsResult.IsDirty)
            {
                supplementaryPartyList = new List<EsdhParty>();
                if (supplementaryCaseWorkersResult.IsDirty)
                {
                    var supplCaseWorkerList = GetPartiesFromPartyReferences(supplementaryCaseWorkersResult.New, false, out notFoundDetails);

                    if (supplCaseWorkerList == null)
                    {
                        result.AddError(_("Unable to assign supplementary case worker to dossier '{0}' (Id: {1}). Reason: {2}.", dossier.Title, dossier.DocumentNumber, notFoundDetails));
                    }
                    else
                        supplementaryPartyList.AddRange(supplCaseWorkerList);
                }

                if (supplementaryUnitsResult.IsDirty)
                {
                    var supplUnitList = GetPartiesFromPartyReferences(supplementaryUnitsResult.New, false, out notFoundDetails);

                    if (supplUnitList == null)
                    {
                        result.AddError(_("Unable to assign supplementary unit to dossier '{0}' (Id: {1}). Reason: {2}.", dossier.Title, dossier.DocumentNumber, notFoundDetails));
                    }
                    else
                        supplementaryPartyList.AddRange(supplUnitList);
                }

                // Stored entries are merged in only when at most one of the two inputs is dirty.
                // When both are dirty, the combined new list is used alone. Stored case workers
                // are kept unless the case-workers input clears them, and stored units are kept
                // only when neither input clears.
                if (!supplementaryCaseWorkersResult.IsDirty || !supplementaryUnitsResult.IsDirty)
                {
                    var existing = new List<EsdhParty>();

                    if (!supplementaryCaseWorkersResult.ClearExisting)
                        existing.AddRange(EsdhPartyHandler.GetAdditionalCaseWorkers(dossier.NodeId, currentUserInfo) ?? new List<EsdhParty>());

                    if (!supplementaryCaseWorkersResult.ClearExisting && !supplementaryUnitsResult.ClearExisting)
                        existing.AddRange(EsdhPartyHandler.GetAdditionalUnits(dossier.NodeId, currentUserInfo) ?? new List<EsdhParty>());

                    if (existing.Count > 0)
                    {
                        existing.AddRange(supplementaryPartyList);
                        supplementaryPartyList = existing;
                    }
                }
            }
#pragma warning restore 618

            List<EsdhParty> supplCaseWorkerListFromSupplementaryPartyList = null;
            List<EsdhParty> supplUnittListFromSupplementaryPartyList = null;
            // The combined list is split again by the nature of each party rather than by which
            // input it came from. Non-organizations and distribution lists become case workers,
            // and other organizations become units, so a unit supplied as a case worker ends up
            // among the units.
            if (supplementaryPartyList != null)
            {
                supplCaseWorkerListFromSupplementaryPartyList = new List<EsdhParty>();
                supplUnittListFromSupplementaryPartyList = new List<EsdhParty>();
                foreach (var sp in supplementaryPartyList)
                {
                    if (!sp.IsOrganization || sp.IsDistributionList)
                    {
                        supplCaseWorkerListFromSupplementaryPartyList.Add(sp);
                    }
                    else
                    {
                        supplUnittListFromSupplementaryPartyList.Add(sp);
                    }
                }
            }

            var involvedPartiesResult = dossierResult.InvolvedParties;
            List<EsdhParty> involvedParties = null;
            if (involvedPartiesResult.IsDirty)
            {
                // Involved parties may come from other authorities and follow the same
                // append-unless-ClearExisting rule as receivers.
                involvedParties = GetPartiesFromPartyReferences(involvedPartiesResult.New, true, out notFoundDetails);

                if (involvedParties == null)
                {
                    result.AddError(_("Unable to assign involved parties to dossier '{0}' (Id: {1}). Reason: {2}.", dossier.Title, dossier.DocumentNumber, notFoundDetails));
                }
                else
                {
                    if (!involvedPartiesResult.ClearExisting)
                    {
                        var existing = EsdhPartyHandler.GetInvolvedParties(dossier.NodeId, currentUserInfo);
                        if (existing != null && existing.Count > 0)
                        {
                            existing.AddRange(involvedParties);
                            involvedParties = existing;
                        }
                    }
                }
            }

            var keywordsResult = dossierResult.Keywords;
            List<KeyWord> keywords = null;
            // This block also runs when only ClearExisting is set. Lookups use throwOnMissing
            // false, so unknown codes become errors instead of exceptions. With ClearExisting, an
            // unresolved or absent list becomes an empty list; without it, the stored keywords are
            // read and the new ones appended after them.
            if (keywordsResult.IsDirty || keywordsResult.ClearExisting)
            {
                //Get keywords
                if (keywordsResult.IsDirty)
                {
                    keywords = GetKeywordsFromEnums(keywordsResult.New, out notFoundDetails, false);

                    if (keywords == null)
                    {
                        result.AddError(_("Unable to assign keywords to dossier with dossier id {0} '{1}'. Reason: {2}.", dossier.DocumentNumber, dossier.Title, notFoundDetails));
                    }
                }

                if (keywordsResult.ClearExisting)
                {
                    if (keywords == null)
                        keywords = new List<KeyWord>();
                }
                else if (keywords != null)
                {
                    var keyWordHandler = new KeyWordHandler();
                    var existing = keyWordHandler.Read(dossier.NodeId);
                    if (existing != null && existing.Count > 0)
                    {
                        existing.AddRange(keywords);
                        keywords = existing;
                    }
                }
            }

            var accessRestrictionsResult = dossierResult.AccessRestrictions;
            // Lazy: references are resolved, and errors recorded, only on first read. That happens
            // when the inherit flag is computed or when the security groups are filled into the
            // update args. A conversion failure therefore throws a ValidationException at that
            // first read.
            Lazy<List<NodeAccess>> accessRestrictions = new Lazy<List<NodeAccess>>(() =>
            {
                var accessRestrictionsList = GetAccessRestrictionsFromPartyGroupReferences(dossier.NodeId, accessRestrictionsResult.New, out notFoundDetails);

                if (accessRestrictionsList == null)
                {
                    result.AddError(_("Unable to assign access restrictions to dossier '{0}' (Id: {1}). Reason: {2}.", dossier.Title, dossier.DocumentNumber, notFoundDetails));
                }
                else
                {
                    if (!accessRestrictionsResult.ClearExisting)
                    {
                        var existing = NodeAccessHandler.GetSecurityGroups(dossier.NodeId, false, currentUserInfo);
                        if (existing != null && existing.Count > 0)
                        {
                            existing.AddRange(accessRestrictionsList);
                            accessRestrictionsList = existing;
                        }
                    }
                }

                return accessRestrictionsList;
            });

            var inheritAccessRestrictionsResult = dossierResult.InheritAccessRestrictions;
            // Item1 is the security group action for the update args and Item2 the effective
            // inherit flag. The lambda captures the dossier variable, not its value, so it sees
            // the dossier as re-read after the side writes below.
            var newSecurityGroupAction = Lazy.New(() => GetSecurityGroupAction(accessRestrictions.Value, inheritAccessRestrictionsResult.New, dossier.IsOnCase, dossier.parentId, dossierResult));

            var responsibleResult = dossierResult.Responsible;
            List<EsdhParty> responsibleParties = null;
            if (responsibleResult.IsDirty)
            {
                // Only the first resolved responsible party is used. Clearing the responsible
                // while access is Unit records an error, but the update still runs with no
                // responsible.
                responsibleParties = GetPartiesFromPartyReferences(responsibleResult.New, false, out notFoundDetails);

                if (responsibleParties == null)
                {
                    result.AddError(_("Unable to assign responsible to dossier '{0}' (Id: {1}). Reason: {2}.", dossier.Title, dossier.DocumentNumber, notFoundDetails));
                }
                else
                {
                    if (responsibleParties.Count == 0 && newAccessLevel.Value == F2Dossier.AccessTypes.Unit)
                    {
                        result.AddError(_("Unable to clear responsible on dossier '{0}' (Id: {1}) when access is set to Unit.", dossier.Title, dossier.DocumentNumber));
                    }
                }
            }

            bool needsUpdate = false;
            // Extension data is written straight away, outside the main update. It is skipped only
            // when the result started empty and is still empty, and any write marks the dossier
            // for a re-read.
            if (!dossierResult.WasInitializedWithEmptyExtensionData || dossierResult.ExtensionData.Count > 0)
            {
                needsUpdate = true;

                UpdateExtensionData(dossier.NodeId, NodeTypes.EsdhDossier, dossierResult.ExtensionData);
            }

            var textResult = dossierResult.Text;
            if (textResult.IsDirty)
            {
                needsUpdate = true;

                // A dirty text creates a new version of the dossier document immediately, before
                // the main update.
                UpdateDossierDocument(dossier.NodeId, textResult.New);
            }

            var externalAccessResult = dossierResult.ExternalAccess;
            if (externalAccessResult.IsDirty)
            {
                // Clearing is not allowed here. The access type is changed only when it resolves
                // to an item whose id differs from the current one, and the change goes straight
                // through the handler with every user interaction skipped.
                var externalAccessType = GetEnumTypeItemFromEnum(externalAccessResult.New, EnumTypeConstants.DocumentAccessTypeEnumTypeId, false);
                if (externalAccessType != null && externalAccessType.Id != dossier.DocumentAccessType)
                {
                    needsUpdate = true;

                    dh.ChangeDocumentAccessType(dossier.NodeId, externalAccessType, UserInteractionArgs.SkipAll);
                }
            }

            // The side writes above changed stored state, so the dossier is read again and handed
            // to args. The property assignments below then start from current data.
            if (needsUpdate)
            {
                needsUpdate = false;
                dossier = dh.Read(dossier.NodeId);
                args.Dossier = dossier;
            }

            // Stored party info is loaded only when some party slot needs a fallback value, and it
            // reads whatever dossier the variable holds at that moment.
            var dossierPartyInfo = Lazy.New(() => dh.GetF2DossierPartyInfo(dossier));
            
            var titleResult = dossierResult.Title;
            if (titleResult.IsDirty)
                dossier.Title = titleResult.New;
            
            var deadlineResult = dossierResult.Deadline;
            if (deadlineResult.IsDirty)
                dossier.DeadLine = deadlineResult.New;

            var letterDateResult = dossierResult.LetterDate;
            if (letterDateResult.IsDirty)
                dossier.DossierDate = letterDateResult.New;

            var receivedDateResult = dossierResult.ReceivedDate;
            if (receivedDateResult.IsDirty)
                dossier.MailReceivedDate = receivedDateResult.New;
            
            var sentDateResult = dossierResult.SentDate;
            if (sentDateResult.IsDirty)
                dossier.MailSendDate = sentDateResult.New;

            var reminderDateResult = dossierResult.ReminderDate;
            if (reminderDateResult.IsDirty)
                dossier.RemindDate = reminderDateResult.New;
            
            var statusResult = dossierResult.Status;
            if (statusResult.IsDirty)
                dossier.Status = ConvertStringToStatus(statusResult.New);

            if (accessLevelResult.IsDirty)
                dossier.AccessType = newAccessLevel.Value;
            
            var archivedResult = dossierResult.Archived;
            if (archivedResult.IsDirty)
                dossier.Archived = archivedResult.New;
            
            var cprNumberResult = dossierResult.CprNumber;
            // CopyClearOnEmpty turns "" into null, so a script can clear the CPR number by
            // assigning an empty string.
            if (cprNumberResult.IsDirty)
                dossier.CprNumber = CopyClearOnEmpty(cprNumberResult.New);

            var documentTypeResult = dossierResult.DocumentType;
            if (documentTypeResult.IsDirty)
                dossier.DocumentType = ConvertStringToDocumentType(documentTypeResult.New);

            var previousCaseTextResult = dossierResult.PreviousCaseNumber;
            if (previousCaseTextResult.IsDirty)
                dossier.PreviousCaseNumber = CopyClearOnEmpty(previousCaseTextResult.New);

            var processStepResult = dossierResult.ProcessStep;
            // The process step enum type comes from the dossier itself rather than a fixed
            // constant, and clearing is allowed.
            if (processStepResult.IsDirty)
                dossier.ProcessStepId = GetEnumTypeItemIdFromEnum(processStepResult.New, dossier.TaskGuideProcessStepEnumTypeId, true);

            // The flag stored is the effective one from GetSecurityGroupAction, which may differ
            // from what the script asked for.
            if (inheritAccessRestrictionsResult.IsDirty)
                dossier.AccessInherit = newSecurityGroupAction.Value.Item2;

            // Exceptions from here to the end of the update are recorded on the result instead of
            // propagating, so the navigation change below is still applied.
            try
            {
                // Merging runs only when documents are not yet permanently locked, while the lock
                // after the update runs whenever it was requested.
                if (dossierResult.PostMergeAndPermanentlyLockDocuments && !dossier.DocumentsPermanentlyLocked)
                {
                    var ds = new DocumentService();
                    ds.PostMergeAllExistingDocumentsOnDossier(dossier.NodeId);
                }

                // Responsible and sender are always set. A resolved new value wins, and a failed
                // lookup falls back to the stored party, so a failure never clears the slot.
                if (responsibleResult.IsDirty)
                    args.Responsible = responsibleParties != null ? responsibleParties.FirstOrDefault() : dossierPartyInfo.Value.Responsible;
                else
                    args.Responsible = dossierPartyInfo.Value.Responsible;

                if (senderResult.IsDirty)
                    args.Sender = senders != null ? senders.FirstOrDefault() : dossierPartyInfo.Value.Sender;
                else
                    args.Sender = dossierPartyInfo.Value.Sender;

                // Receivers, cc and bcc lists are assigned only when dirty; a failed lookup falls
                // back to the stored list.
                if (receiversResult.IsDirty)
                    args.Receivers = receiverList ?? dossierPartyInfo.Value.Receivers;

                if (ccReceiversResult.IsDirty)
                    args.CcList = ccReceiverList ?? dossierPartyInfo.Value.CcForDossier;

                if (bccReceiversResult.IsDirty)
                    args.BccList = bccReceiverList ?? dossierPartyInfo.Value.BccForDossier;

                if (supplementaryCaseWorkersResult.IsDirty || supplementaryUnitsResult.IsDirty)
                {
                    args.SupplUnits = supplUnittListFromSupplementaryPartyList ?? dossierPartyInfo.Value.SupplementaryUnits;
                    args.SupplCaseWorkers = supplCaseWorkerListFromSupplementaryPartyList ?? dossierPartyInfo.Value.SupplementaryCaseWorkers;
                }

                if (involvedPartiesResult.IsDirty)
                    args.InvolvedParties = involvedParties ?? dossierPartyInfo.Value.InvolvedParties;
                else
                    args.InvolvedParties = dossierPartyInfo.Value.InvolvedParties;

                // Keywords are always assigned: the merged list when dirty and resolved, otherwise
                // the stored keywords read afresh.
                if (keywordsResult.IsDirty)
                    args.Keywords = (keywords?.ToList()) ?? new KeyWordHandler().Read(dossier.NodeId);
                else
                    args.Keywords = new KeyWordHandler().Read(dossier.NodeId);

                if (inheritAccessRestrictionsResult.IsDirty)
                    args.SecurityGroupAction = newSecurityGroupAction.Value.Item1;

                if (inheritAccessRestrictionsResult.IsDirty || accessRestrictionsResult.IsDirty)
                    args.NewDossierSecurityGroups = accessRestrictions.Value;

                // If the restriction lookup produced no list but the action will touch security
                // groups, the stored groups are loaded so that the update keeps them.
                if (accessRestrictionsResult.IsDirty || inheritAccessRestrictionsResult.IsDirty)
                {
                    if (args.NewDossierSecurityGroups == null && newSecurityGroupAction.Value.Item1 != F2Dossier.SecurityGroupActions.DoNotModifySecurityGroups)
                    {
                        args.NewDossierSecurityGroups = NodeAccessHandler.GetSecurityGroups(dossier.NodeId, false, currentUserInfo);
                    }
                }

                // Every update made from a script uses the IgnoreAccessRestriction mode for
                // parties without access.
                args.PartiesWithoutAccessArgs = new PartiesWithoutAccessArgs(PartiesWithoutAccessArgs.AccessHandlingModeType.IgnoreAccessRestriction, null);

                dh.Update(args);

                if (dossierResult.PostMergeAndPermanentlyLockDocuments)
                    new DossierService().PermanentlyLockDocumentsOnDossier(dossier.NodeId);
            }
            catch (Exception e)
            {
                result.AddError(e);
            }

            var navigationResult = dossierResult.Navigation;
            if (navigationResult.IsDirty)
                UpdateNavigation(dossier.NodeId, navigationResult.New);
        }

        private static Tuple<F2Dossier.SecurityGroupActions, bool> GetSecurityGroupAction(List<NodeAccess> accessRestrictions, bool inheritAccessRestrictions, bool onCase, long caseNodeId, IDossierResult dossierResult)
        {
            // Rules: if the inherit flag is not dirty and no new restrictions exist, nothing
            // changes. Without any restrictions, inherit is forced to true. With restrictions,
            // inherit is forced to false when the dossier is not on a case or the case has no
            // security groups. Otherwise the requested flag stands.
            var accessInheritIsDirty = dossierResult.InheritAccessRestrictions.IsDirty;

            var accessRestrictionsResult = dossierResult.AccessRestrictions;
            var hasOrigAccessRestrictions = accessRestrictionsResult.Orig != null && accessRestrictionsResult.Orig.Count > 0;

            if (!accessInheritIsDirty && accessRestrictions == null)
            {
                return new Tuple<F2Dossier.SecurityGroupActions, bool>(F2Dossier.SecurityGroupActions.DoNotModifySecurityGroups, inheritAccessRestrictions);
            }

            // A null list means the restrictions were not resolved, so the original restrictions
            // decide whether any exist; an empty list counts as none.
            var newHasAccessRestrictions = accessRestrictions != null ? accessRestrictions.Count > 0 : hasOrigAccessRestrictions;
            if (!newHasAccessRestrictions)
            {
                if (accessInheritIsDirty && !inheritAccessRestrictions)
                    Logger.Warn("Cannot set InheritAccessRestrictions=false when dossier has no access restrictions. InheritAccessRestrictions will be set true.");
                inheritAccessRestrictions = true;
            }
            else
            {
                if (!onCase)
                {
                    if (accessInheritIsDirty && inheritAccessRestrictions)
                        Logger.Warn("Cannot set InheritAccessRestrictions=true when dossier is not on a case. InheritAccessRestrictions will be set false.");
                    inheritAccessRestrictions = false;
                }
                else
                {
                    // Only checked for a dossier on a case with restrictions of its own; the case
                    // is the node whose id was passed as caseNodeId.
                    bool caseHasAccessRestrictions = NodeAccessHandler.GetSecurityGroups(caseNodeId, false, ObjectContainer.PrivaViaInstance
                        .Resolve<ICurrentUserService>().Context.CurrentUserInfo).Any();
                    if (!caseHasAccessRestrictions)
                    {
                        if (accessInheritIsDirty && inheritAccessRestrictions)
                            Logger.Warn("Cannot set InheritAccessRestrictions=true when case has no access restrictions. InheritAccessRestrictions will be set false.");
                        inheritAccessRestrictions = false;
                    }
                }
            }

            // Example: a dossier on a case that has groups, new restrictions [G] and a requested
            // inherit of true gives (InheritFromParent, true); the same dossier off any case gives
            // (LimitToDossierSecurityGroup, false).
            var action = inheritAccessRestrictions ? F2Dossier.SecurityGroupActions.InheritFromParent : F2Dossier.SecurityGroupActions.LimitToDossierSecurityGroup;

            return new Tuple<F2Dossier.SecurityGroupActions, bool>(action, inheritAccessRestrictions);
        }

        private static void UpdateDossierDocument(long dossierNodeId, string text)
        {
            // A null text leaves the document untouched, whereas an empty string still writes a
            // new version.
            if (text == null)
                return;

            // Update document with node id.
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            // The dossier must already have its dossier document; this method only adds versions
            // and never creates the document.
            var doc = DocHandler.GetChildDocumentByF2DocumentType(dossierNodeId, F2DocumentType.DossierDocument, currentUserInfo);
            if (doc == null)
                throw new ValidationException(_("Dossier document does not exist."));

            // Create new version of document
            var updatedDocumentContent = EncodingUtility.GetBytesForUTF8WithBOM(text);
            // The old version becomes the parent and the version number is raised by one, for
            // example 3 becomes parent 3 of version 4. The content hash is computed from the same
            // bytes that are stored.
            doc.ParentVersion = doc.Version;
            doc.Version++;
            DocHandler.CreateDocumentVersion(doc, updatedDocumentContent, Document.ContentMd5(updatedDocumentContent), currentUserInfo);
        }

        #endregion

        #region Case

        /// <summary>
        /// Ordering matters: a requested reopen runs first so the updates apply to an open case,
        /// and a requested close runs last, after every other change has been saved.
        /// </summary>
        public static void UpdateCase(F2Case f2case, ICaseResult caseResult, F2ValueConverterArgs args, ScriptExecutionResult result)
        {
            // Do case open handling before rest of updates.
            f2case = HandleOpenCaseRequest(f2case, caseResult, result);

            string notFoundDetails;

            var responsibleResult = caseResult.Responsible;

            List<EsdhParty> partyList = null;
            if (responsibleResult.IsDirty)
            {
                partyList = GetPartiesFromPartyReferences(responsibleResult.New, false, out notFoundDetails);

                if (partyList == null)
                {
                    result.AddError(_("Unable to assign responsible to case {0} '{1}'. Reason: {2}.", f2case.F2CaseNumber, f2case.Title, notFoundDetails));
                }
            }

            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

            var supplementaryCaseWorkersResult = caseResult.SupplementaryCaseWorkers;
            List<EsdhParty> supplCaseWorkerList = null;
            if (supplementaryCaseWorkersResult.IsDirty)
            {
                supplCaseWorkerList = GetPartiesFromPartyReferences(supplementaryCaseWorkersResult.New, false, out notFoundDetails);

                if (supplCaseWorkerList == null)
                {
                    result.AddError(_("Unable to assign supplementary case worker to case {0} '{1}'. Reason: {2}.", f2case.F2CaseNumber, f2case.Title, notFoundDetails));
                }
                else
                {
                    if (!supplementaryCaseWorkersResult.ClearExisting)
                    {
                        // Stored additional case workers and units are combined with Union, which
                        // drops duplicates by equality. The new entries are then appended without
                        // further duplicate removal.
                        var existing = (EsdhPartyHandler.GetAdditionalCaseWorkers(f2case.NodeId, currentUserInfo) ?? new List<EsdhParty>())
                            .Union(EsdhPartyHandler.GetAdditionalUnits(f2case.NodeId, currentUserInfo) ?? new List<EsdhParty>()).ToList();
                        if (existing.Count > 0)
                        {
                            existing.AddRange(supplCaseWorkerList);
                            supplCaseWorkerList = existing;
                        }
                    }
                }
            }

            var involvedPartiesResult = caseResult.InvolvedParties;
            List<EsdhParty> involvedParties = null;
            if (involvedPartiesResult.IsDirty)
            {
                involvedParties = GetPartiesFromPartyReferences(involvedPartiesResult.New, true, out notFoundDetails);

                if (involvedParties == null)
                {
                    result.AddError(_("Unable to assign involved party to case {0} '{1}'. Reason: {2}.", f2case.F2CaseNumber, f2case.Title, notFoundDetails));
                }
                else
                {
                    if (!involvedPartiesResult.ClearExisting)
                    {
                        var existing = EsdhPartyHandler.GetInvolvedParties(f2case.NodeId, currentUserInfo);
                        if (existing != null && existing.Count > 0)
                        {
                            existing.AddRange(involvedParties);
                            involvedParties = existing;
                        }
                    }
                }
            }

            var processInstructionsResult = caseResult.ProcessInstructions;
            List<int> processInstructions = null;
            // The list path runs when the list is dirty or the original list held more than one
            // code. Otherwise the single ProcessInstruction value is converted with throwOnMissing
            // true, so an unknown code there throws. The result is always assigned to ActionCodes
            // below.
            if (processInstructionsResult.IsDirty || processInstructionsResult.Orig.Count > 1)
            {
                processInstructions = GetEnumTypeItemIdsFromActionCode(processInstructionsResult.New, out notFoundDetails, false);

                if (processInstructions == null)
                {
                    result.AddError(_("Unable to assign action code to case {0} '{1}'. Reason: {2}.", f2case.F2CaseNumber, f2case.Title, notFoundDetails));
                }
                else
                {
                    if (!processInstructionsResult.ClearExisting)
                    {
                        var service = new CaseService();
                        // Stored action codes come from CaseService as ids, and the newly resolved
                        // ids are appended after them.
                        var existing = service.GetActionCodesAsEnumTypeInfo(f2case.NodeId).Select(a => a.Id).ToList();
                        if (existing != null && existing.Count > 0)
                        {
                            existing.AddRange(processInstructions);
                            processInstructions = existing;
                        }
                    }
                }
            }
            else
            {
                processInstructions = GetEnumTypeItemIdsFromActionCode(caseResult.ProcessInstruction.New, out notFoundDetails);
            }

            var keywordsResult = caseResult.Keywords;
            List<KeyWord> keywords = null;
            // Unlike the dossier path, ClearExisting alone does nothing for case keywords; the
            // block runs only when the list is dirty.
            if (keywordsResult.IsDirty)
            {
                keywords = GetKeywordsFromEnums(keywordsResult.New, out notFoundDetails, false);

                if (keywords == null)
                {
                    result.AddError(_("Unable to assign keywords to case {0} '{1}'. Reason: {2}.", f2case.F2CaseNumber, f2case.Title, notFoundDetails));
                }

                if (keywordsResult.ClearExisting)
                {
                    if (keywords == null)
                        keywords = new List<KeyWord>();
                }
                else if (keywords != null)
                {
                    var keyWordHandler = new KeyWordHandler();
                    var existing = keyWordHandler.Read(f2case.NodeId);
                    if (existing != null && existing.Count > 0)
                    {
                        existing.AddRange(keywords);
                        keywords = existing;
                    }
                }
            }

            var accessRestrictionsResult = caseResult.AccessRestrictions;
            List<NodeAccess> accessRestrictions = null;
            // Security groups are sent only when resolved, and DoUpdateSecurityGroups is set
            // alongside them so the service applies the list.
            if (accessRestrictionsResult.IsDirty)
            {
                accessRestrictions = GetAccessRestrictionsFromPartyGroupReferences(f2case.NodeId, accessRestrictionsResult.New, out notFoundDetails);

                if (accessRestrictions == null)
                {
                    result.AddError(_("Unable to assign access restrictions to case {0} '{1}'. Reason: {2}.", f2case.F2CaseNumber, f2case.Title, notFoundDetails));
                }
                else
                {
                    if (!accessRestrictionsResult.ClearExisting)
                    {
                        var existing = NodeAccessHandler.GetSecurityGroups(f2case.NodeId, false, currentUserInfo);
                        if (existing != null && existing.Count > 0)
                        {
                            existing.AddRange(accessRestrictions);
                            accessRestrictions = existing;
                        }
                    }
                }
            }

            var caseService = new CaseService();
            // The args start from the stored case, so every field not overwritten below is sent
            // back unchanged.
            var updateCaseArgs = caseService.GetUpdateCaseArgs(f2case.NodeId);

            var titleResult = caseResult.Title;
            if (titleResult.IsDirty)
                updateCaseArgs.Title = titleResult.New;

            var cprNumberResult = caseResult.CprNumber;
            if (cprNumberResult.IsDirty)
                updateCaseArgs.CprCvrNumber = CopyClearOnEmpty(cprNumberResult.New);
            
            var externalIdResult = caseResult.ExternalId;
            if (externalIdResult.IsDirty)
                updateCaseArgs.ExternalId = CopyClearOnEmpty(externalIdResult.New);

            var journalPlanCodeResult = caseResult.JournalPlan;
            if (journalPlanCodeResult.IsDirty)
                updateCaseArgs.JournalPlanCode = GetEnumTypeItemIdFromEnum(journalPlanCodeResult.New, EnumTypeConstants.JournalPlanEnumTypeId, true);
            
            updateCaseArgs.ActionCodes = processInstructions;

            var deletionActionResult = caseResult.DeletionAction;
            if (deletionActionResult.IsDirty)
                updateCaseArgs.DisposalCode = GetEnumTypeItemIdFromEnum(deletionActionResult.New, EnumTypeConstants.DisposalCodeEnumTypeId, true);

            var externalAccessResult = caseResult.ExternalAccess;
            if (externalAccessResult.IsDirty)
                updateCaseArgs.DocumentAccessType = GetEnumTypeItemIdFromEnum(externalAccessResult.New, EnumTypeConstants.DocumentAccessTypeEnumTypeId, false);

            var deadlineResult = caseResult.Deadline;
            if (deadlineResult.IsDirty)
                updateCaseArgs.Deadline = deadlineResult.New;
            
            var previousCaseTextResult = caseResult.PreviousCaseNumber;
            if (previousCaseTextResult.IsDirty)
                updateCaseArgs.PreviousCaseNumber = CopyClearOnEmpty(previousCaseTextResult.New);

            var progressCodeResult = caseResult.ProgressCode;
            if (progressCodeResult.IsDirty)
                updateCaseArgs.ProgressCode = ConvertStringToProgressCode(progressCodeResult.New?.Code);
            
            if (partyList != null)
                updateCaseArgs.Responsible = partyList.FirstOrDefault();

            if (supplCaseWorkerList != null)
                updateCaseArgs.SupplementaryCaseWorkers = supplCaseWorkerList;

            if (involvedParties != null)
                updateCaseArgs.InvolvedParties = involvedParties;

            if (accessRestrictions != null)
            {
                updateCaseArgs.SecurityGroups = accessRestrictions;
                updateCaseArgs.DoUpdateSecurityGroups = true;
            }

            if (keywords != null)
                updateCaseArgs.Keywords = keywords;

            try
            {
                // The case's LastUpdated value is passed with the args; any failure is recorded
                // and the remaining steps still run.
                caseService.UpdateCase(f2case.LastUpdated, updateCaseArgs, false);
            }
            catch (Exception e)
            {
                result.AddError(e);
            }

            // Extension data and field data each have their own try block, so a failure in one
            // still lets the other and the close request run.
            if (!caseResult.WasInitializedWithEmptyExtensionData || caseResult.ExtensionData.Count > 0)
            {
                try
                {
                    UpdateExtensionData(f2case.NodeId, NodeTypes.EsdhCase, caseResult.ExtensionData);
                }
                catch (Exception e)
                {
                    result.AddError(e);
                }
            }
            
            try
            {
                // Field data is written only when some fields were modified, using
                // ExtensionRecordService.NonvalidatingFieldAccessValidator. A
                // FieldValuesTypeException adds each of its messages as a separate error.
                if (caseResult.ModifiedFieldData?.Count > 0)
                {
                    UpdateCaseFieldData(f2case.NodeId, caseResult.ModifiedFieldData, args, ExtensionRecordService.NonvalidatingFieldAccessValidator);
                }
            }
            catch (FieldValuesTypeException e)
            {
                e.Errors.ForEach(m => result.AddError(m));
            }
            catch (Exception e)
            {
                result.AddError(e);
            }

            var navigationResult = caseResult.Navigation;
            if (navigationResult.IsDirty)
                UpdateNavigation(f2case.NodeId, navigationResult.New);
            
            // Passed by ref so that, after a successful close, f2case refers to the re-read closed
            // case.
            HandleCloseCaseRequest(ref f2case, caseResult, caseService, result);
        }

        public static F2Case HandleOpenCaseRequest(F2Case f2case, ICaseResult caseResult, ScriptExecutionResult result)
        {
            var closedResult = caseResult.Closed;
            // Acts only when Closed is dirty, the case is currently closed and the new value is
            // false. The re-read case is returned so callers continue with its open state; on
            // failure the error is recorded and the original case is returned.
            if (closedResult.IsDirty && f2case.Status == CaseBase.CaseStatus.Closed)
            {
                if (closedResult.New == false)
                {
                    try
                    {
                        var caseService = new CaseService();
                        caseService.OpenCase(new OpenCaseArgs(f2case.NodeId));
                        return caseService.Read(f2case.NodeId);
                    }
                    catch (Exception e)
                    {
                        result.AddError(_("The case '{0}' (case number: {1}) could not be opened. Reason: {2}", f2case.Title, f2case.F2CaseNumber, e.Message));
                    }
                }
            }
            return f2case;
        }

        public static void HandleCloseCaseRequest(ref F2Case f2case, ICaseResult caseResult, CaseService cs, ScriptExecutionResult result)
        {
            var closedResult = caseResult.Closed;
            // Mirror of the open request: it acts only on a dirty Closed of true for a case that
            // is open, and re-reads the case after closing.
            if (closedResult.IsDirty && f2case.Status == CaseBase.CaseStatus.Open)
            {
                if (closedResult.New == true)
                {
                    try
                    {
                        cs.CloseCase(new CloseCaseArgs(f2case.NodeId));
                        f2case = cs.Read(f2case.NodeId);
                    }
                    catch (Exception e)
                    {
                        result.AddError(_("The case '{0}' (case number: {1}) could not be closed. Reason: {2}", f2case.Title, f2case.F2CaseNumber, e.Message));
                    }
                }
            }
        }

        public static string CopyClearOnEmpty(string src)
        {
            // Only the exact empty string maps to null; null and whitespace strings are returned
            // unchanged.
            return src == "" ? null : src;
        }

        public static List<EnumTypeItemInfo> GetProcessInstructionsForCase(long caseNodeId)
        {
            var cs = new CaseService();

            var actionCodes = cs.GetActionCodesAsEnumTypeInfo(caseNodeId);

            // A null result from the service becomes an empty list, so callers can enumerate
            // without a null check.
            return actionCodes ?? new List<EnumTypeItemInfo>(0);
        }

        public static List<EnumTypeItem> GetKeywords(long nodeId)
        {
            var keyWordHandler = new KeyWordHandler();
            var enumTypeItemsHandler = new EnumTypeItemsHandler();
            // Keywords are mapped to unlocalized enum items by KeyWordId, unlike the localized
            // lookups used when converting script input.
            return keyWordHandler.Read(nodeId).Select(kw => enumTypeItemsHandler.GetItemByIdUnlocalized(kw.KeyWordId, false)).ToList();
        }

        public static ScriptParty GetResponsible(long nodeId)
        {
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            var esdhParty = EsdhPartyHandler.GetResponsible(nodeId, currentUserInfo);
            // A node without a responsible party gives null instead of an empty ScriptParty.
            if(esdhParty != null)
                return new ScriptParty(esdhParty);
            return null;
        }

        public static IReadOnlyCollection<ScriptParty> GetSupplementaryCaseWorkers(long nodeId)
        {
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            var caseWorkers = EsdhPartyHandler.GetAdditionalCaseWorkers(nodeId, currentUserInfo) ?? new List<EsdhParty>();
            var units = EsdhPartyHandler.GetAdditionalUnits(nodeId, currentUserInfo) ?? new List<EsdhParty>();
            // Additional case workers and units are reported together; Union drops any party that
            // appears in both lists.
            return caseWorkers.Union(units)
                .Select(p => new ScriptParty(p)).ToList();
        }

        public static IReadOnlyCollection<ScriptParty> GetInvolvedParties(long nodeId)
        {
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            var parties = EsdhPartyHandler.GetInvolvedParties(nodeId, currentUserInfo) ?? new List<EsdhParty>();
            return parties.Select(p => new ScriptParty(p)).ToList();
        }

        public static IReadOnlyCollection<EsdhParty> GetAccessRestrictions(long nodeId)
        {
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            var securityGroups = NodeAccessHandler.GetSecurityGroups(nodeId, false, currentUserInfo);
            // Stored security groups are converted back into parties, the same form scripts use
            // when setting access restrictions.
            return EsdhPartyHandler.GetPartiesFromNodeAccessList(securityGroups, currentUserInfo);
        }

        public static ScriptParty GetSender(long nodeId)
        {
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            var esdhParty = EsdhPartyHandler.GetSender(nodeId, currentUserInfo);
            if(esdhParty != null)
                return new ScriptParty(esdhParty);
            return null;
        }

        public static IReadOnlyCollection<ScriptParty> GetReceivers(long nodeId)
        {
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            var parties = EsdhPartyHandler.GetReceivers(nodeId, currentUserInfo) ?? new List<EsdhParty>();
            return parties.Select(p => new ScriptParty(p)).ToList();
        }

        public static IReadOnlyCollection<ScriptParty> GetCcReceivers(long nodeId)
        {
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            var parties = EsdhPartyHandler.GetCCList(nodeId, currentUserInfo) ?? new List<EsdhParty>();
            return parties.Select(p => new ScriptParty(p)).ToList();
        }

        public static IReadOnlyCollection<ScriptParty> GetBccReceivers(long nodeId)
        {
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            var parties = EsdhPartyHandler.GetBccList(nodeId, currentUserInfo) ?? new List<EsdhParty>();
            return parties.Select(p => new ScriptParty(p)).ToList();
        }

        public static IReadOnlyCollection<ScriptParty> GetSupplementaryUnitsForDossier(long nodeId)
        {
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            var units = EsdhPartyHandler.GetAdditionalUnits(nodeId, currentUserInfo) ?? new List<EsdhParty>();
            // Only the additional units are returned; additional case workers are not included.
            return units.Select(p => new ScriptParty(p)).ToList();
        }

        public static IReadOnlyCollection<Document> GetDocumentsForDossier(long nodeId)
        {
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            // Both flags are passed to the handler as false.
            return DocHandler.GetChildrenDocuments(nodeId, false, false, currentUserInfo);
        }

        public static string GetDossierDocumentText(long dossierNodeId)
        {
            string text = null;
            var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            // Returns null when there is no dossier document or when reading fails. A
            // SqlDeadlockException is the only exception rethrown; every other exception is
            // swallowed and yields null.
            try
            {
                var doc = DocHandler.GetChildDocumentByF2DocumentType(dossierNodeId, F2DocumentType.DossierDocument, currentUserInfo);
                if (doc != null)
                    text = DocHandler.GetDocumentContentLogged(doc.NodeId, currentUserInfo);
            }
            catch (Exception ex)
            {
                if (ex is SqlDeadlockException)
                    throw;
            }
            return text;
        }

        #endregion
    }
}
