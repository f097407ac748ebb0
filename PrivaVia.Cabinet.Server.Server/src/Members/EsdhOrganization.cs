/*
 * Exposes organization and party operations as static calls. Each one passes its arguments
 * unchanged to an IEsdhOrganizationHandler resolved from ObjectContainer. The handler property
 * resolves on every access, so each call asks the container again, and whatever implementation is
 * registered at that moment does the work. Only two members add logic of their own:
 * CreateWithNameValidation rejects blank names before creating, and ExternalPartyReplacedBy reads
 * back party properties after the replacement. Error text is localized through a delegate set up
 * in the static constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.PartyProperties;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.F2;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.PartyProperties;
using PrivaVia.Product.F2.Common.PartyProperties.Args;
using PrivaVia.Utility;

using Party = PrivaVia.Product.F2.Common.Party;


namespace PrivaVia.Cabinet.Server.Server.Members
{
    public static class EsdhOrganization
    {
        /// <summary>
        /// Localization delegate, called as _("text") for messages. It is assigned only in the
        /// static constructor, which runs before any member of the class is first used, so it is
        /// set by the time CreateWithNameValidation throws.
        /// </summary>
        private static readonly LocalizeFormatDelegate _;

        /// <summary>
        /// Expression-bodied, so no instance is cached: each use resolves again from the container.
        /// </summary>
        public static IEsdhOrganizationHandler EsdhOrganizationHandler => ObjectContainer.Instance.Resolve<IEsdhOrganizationHandler>();

        /// <summary>
        /// A new PartyPropertiesService is constructed on each access.
        /// </summary>
        public static PartyPropertiesService PartyPropertiesService => new PartyPropertiesService();
           
        public static EsdhParty Create(int parentOrganizationId, EsdhParty esdhparty, EsdhUserInfo uinf, bool avoidDLPrivilegeCheck = false, Hashtable extraColumns = null, bool creatingUnit = false, bool copyAccessRestrictionFromParent = true, bool isTeam = false, bool skipAuthorityLicenseCheck = true, string accessGroupTrustCodeSynchronizationKey = null, bool refreshFromDatabaseAfterCreate = true, DataRow parentOrg = null)
        {
            // All twelve arguments are passed through unchanged and in the same order; this method
            // adds no checks of its own.
            return EsdhOrganizationHandler.Create
            (
                parentOrganizationId,
                esdhparty,
                uinf, 
                avoidDLPrivilegeCheck, 
                extraColumns,
                creatingUnit, 
                copyAccessRestrictionFromParent, 
                isTeam,
                skipAuthorityLicenseCheck,
                accessGroupTrustCodeSynchronizationKey,
                refreshFromDatabaseAfterCreate,
                parentOrg
            );
        }

        public static EsdhParty CreateWithNameValidation(int parentOrganizationId, EsdhParty esdhparty, EsdhUserInfo uinf, bool avoidDLPrivilegeCheck = false, Hashtable extraColumns = null, bool creatingUnit = false, bool copyAccessRestrictionFromParent = true, bool isTeam = false, bool skipAuthorityLicenseCheck = true)
        {
            // A null party skips the name check and goes on to Create. A name of only whitespace is
            // rejected, for example "  ".
            if (esdhparty != null && string.IsNullOrEmpty(esdhparty.Name?.Trim()))
                throw new ValidationException(_("The party must have a valid name (must contain characters other than whitespace)."));

            // accessGroupTrustCodeSynchronizationKey, refreshFromDatabaseAfterCreate and parentOrg
            // are not passed, so Create uses its defaults: null, true and null.
            return Create(parentOrganizationId, esdhparty, uinf, avoidDLPrivilegeCheck, extraColumns, creatingUnit, copyAccessRestrictionFromParent, isTeam, skipAuthorityLicenseCheck);
        }

        public static EsdhParty CreatePrivateExternalOrganization(EsdhUserInfo uinf)
        {
            return EsdhOrganizationHandler.CreatePrivateExternalOrganization(uinf);
        }

        public static Product.F2.Common.Party.DeleteOrDeactivateOrganizationResult DeleteOrDeactivate(EsdhParty p, EsdhUserInfo uinf, bool deactivateOnly = false, bool skipCanUserEditPartyCheck = false, int maxSubParties = 1)
        {
            // Defaults such as maxSubParties of 1 are filled in here before the handler receives
            // the call.
            return EsdhOrganizationHandler.DeleteOrDeactivate(p, uinf, deactivateOnly, skipCanUserEditPartyCheck, maxSubParties);
        }

        public static PartyPropertiesDTO ExternalPartyReplacedBy(Product.F2.Common.Party.ExternalPartyReplacedByArgs args, EsdhUserInfo uinf)
        {
            // The replacement runs first, and only then are properties read for
            // DocIdFromPartyToBeReplaced. The returned DTO therefore shows that party as it stands
            // after the replacement, read through a new PartyPropertiesService.
            EsdhOrganizationHandler.ExternalPartyReplacedBy(args, uinf);
            return PartyPropertiesService.GetExternalPartyProperties(new GetRegistryExternalPartyPropertiesArgs
            {
                PartyDocId = args.DocIdFromPartyToBeReplaced,
            });
        }

        public static string GetAuthorityTitle(int authorityId)
        {
            return EsdhOrganizationHandler.GetAuthorityTitle(authorityId);
        }

        public static Dictionary<int, DocDates> GetDates(List<int> organizationIds)
        {
            return EsdhOrganizationHandler.GetDates(organizationIds);
        }

        public static int? GetDocIdByFolderNodeId(long folderNodeId)
        {
            return EsdhOrganizationHandler.GetDocIdByFolderNodeId(folderNodeId);
        }

        public static int? GetDocIdBySyncKey(string syncKey)
        {
            return EsdhOrganizationHandler.GetDocIdBySyncKey(syncKey);
        }

        public static int GetIdForExternalTopOrganization()
        {
            return EsdhOrganizationHandler.GetIdForExternalTopOrganization();
        }

        /// <summary>
        /// Overload taking an organization id; the parameterless overload below goes to the
        /// matching handler overload.
        /// </summary>
        public static int GetIdForTopOrganization(int organizationId)
        {
            return EsdhOrganizationHandler.GetIdForTopOrganization(organizationId);
        }

        public static int GetIdForTopOrganization()
        {
            return EsdhOrganizationHandler.GetIdForTopOrganization();
        }

        public static long GetOrganizationFolderNodeId(int organizationId)
        {
            return EsdhOrganizationHandler.GetOrganizationFolderNodeId(organizationId);
        }

        public static int? GetOrganizationIdFromSearchId(int searchId)
        {
            return EsdhOrganizationHandler.GetOrganizationIdFromSearchId(searchId);
        }

        public static int? GetParentAuthorityOrgId(int organizationId)
        {
            return EsdhOrganizationHandler.GetParentAuthorityOrgId(organizationId);
        }

        public static int? GetParentOrgId(int organizationId)
        {
            return EsdhOrganizationHandler.GetParentOrgId(organizationId);
        }

        public static long GetRegistrationOrganizationFolderNodeId(int organizationId)
        {
            return EsdhOrganizationHandler.GetRegistrationOrganizationFolderNodeId(organizationId);
        }

        public static List<int> GetUserIdsInOrganization(int organizationId)
        {
            return EsdhOrganizationHandler.GetUserIdsInOrganization(organizationId);
        }

        public static void HasSubParties(int docId, int? withTrustCode, out bool has, out bool hasActive, int maxSubParties, out List<string> subPartyNames, out bool maxSubPartiesExceeded)
        {
            // All four out values come straight from the handler; maxSubParties is handed on
            // together with the maxSubPartiesExceeded flag it relates to.
            EsdhOrganizationHandler.HasSubParties(docId, withTrustCode, out has, out hasActive, maxSubParties, out subPartyNames, out maxSubPartiesExceeded);
        }

        /// <summary>
        /// Two overloads: this one also passes the child party object, while the other passes only
        /// doc ids. Each goes to the handler overload of the same shape.
        /// </summary>
        public static void MoveOrganization(int childDocId, EsdhParty child, int newParentDocId, EsdhUserInfo uinf)
        {
            EsdhOrganizationHandler.MoveOrganization(childDocId, child, newParentDocId, uinf);
        }

        public static void MoveOrganization(int childDocId, int newParentDocId, EsdhUserInfo uinf)
        {
            EsdhOrganizationHandler.MoveOrganization(childDocId, newParentDocId, uinf);
        }

        public static Product.F2.Common.Party.UndeleteOrReactivateOrganizationDTO UnDeleteOrReactivate(EsdhParty p, bool clearReplacedBy , EsdhUserInfo uinf)
        {
            return EsdhOrganizationHandler.UnDeleteOrReactivate(p, clearReplacedBy, uinf);
        }

        /// <summary>
        /// updateFromCPR defaults to false, and originalParty and extraColumns default to null; the
        /// handler receives them as given.
        /// </summary>
        public static void Update(EsdhParty esdhparty, EsdhUserInfo uinf, bool updateFromCPR = false, EsdhParty originalParty = null, Hashtable extraColumns = null)
        {
            EsdhOrganizationHandler.Update(esdhparty, uinf, updateFromCPR, originalParty, extraColumns);
        }

        public static bool UsedAsNodeParty(int docId)
        {
            return EsdhOrganizationHandler.UsedAsNodeParty(docId);
        }

        public static bool UsedAsReplacedBy(int docId)
        {
            return EsdhOrganizationHandler.UsedAsReplacedBy(docId);
        }

        public static bool UsedAsSecurityGroup(int docId)
        {
            return EsdhOrganizationHandler.UsedAsSecurityGroup(docId);
        }

        public static void ValidateUniqueEmailAndEmailDomain(int topOrganizationId, EsdhParty esdhparty, OrganizationTypeObject organizationType, EsdhUserInfo uinf)
        {
            EsdhOrganizationHandler.ValidateUniqueEmailAndEmailDomain(topOrganizationId, esdhparty, organizationType, uinf);
        }

        public static void ValidateUniqueOrganizationName(string title, int ValidateOrgId)
        {
            EsdhOrganizationHandler.ValidateUniqueOrganizationName(title, ValidateOrgId);
        }

		/// <summary>
		/// Binds _ to FileLocalizer.Default.Localize once, before the class is first used.
		/// </summary>
		static EsdhOrganization()
        {
            _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
        }
    }
}
