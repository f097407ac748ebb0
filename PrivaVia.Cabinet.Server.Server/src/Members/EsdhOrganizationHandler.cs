/*
 * Maintains organization parties, such as units, teams, authorities, external parties, access
 * groups and distribution lists, mostly through direct SQL via DBHandler and through
 * OrganizationAPI. Create, Update, DeleteOrDeactivate, UnDeleteOrReactivate and MoveOrganization
 * all follow the same pattern: load current state, check privileges and validation rules, write
 * the rows, then raise a domain event. Create also provisions folder nodes or a security group
 * first and creates a distribution list afterwards. Email and email-domain uniqueness checks are
 * shared by Create and Update through ValidateUniqueEmailAndEmailDomain. Two lazy fields cache the
 * external organization type and the external top organization id for each instance. Many of the
 * remaining public methods are single-query lookups that map rows to ids, titles or DTOs.
 */
using PrivaVia.Cabinet.Server.Server.Organization;
using PrivaVia.Cabinet.Server.Server.Organization.DomainEvents;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.AdministratorControl;
using PrivaVia.Cabinet.Server.Server.CPR;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.DistributionList;
using PrivaVia.Cabinet.Server.Server.ExtraEmails;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.SecurityGroups;
using PrivaVia.CPR;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.License;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Organization;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.SecurityGroups;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.Party.PartyPicture;
using CuttingEdge.Conditions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Product.F2.Common.License;
using PrivaVia.Castle;

namespace PrivaVia.Cabinet.Server.Server.Members
{
    /// <summary>
    /// Each instance holds its own lazy caches and localizer delegate, so a value is computed at
    /// most once per instance, not once per process.
    /// </summary>
    public class EsdhOrganizationHandler: IEsdhOrganizationHandler
    {
        /// <summary>
        /// Resolves ILicenseService from the container on every read instead of caching the result,
        /// so each property access goes through the container again.
        /// </summary>
        LicenseInformation LicenseInformation => Castle.ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>().LicenseInformation;

        /// <summary>
        /// Read only by DeleteOrDeactivate, where it decides whether administrator approval
        /// templates for the deleted unit are also removed.
        /// </summary>
        bool HasAdminControlLicense => LicenseInformation.UserAdministrationControlLicensed;

        /// <summary>
        /// Formats every user-facing message, with the same placeholder arguments as string.Format.
        /// Inside the Impersonate lambdas the parameter named _ hides this field, so localized
        /// calls placed there would not reach it.
        /// </summary>
        readonly LocalizeFormatDelegate _;

        /// <summary>
        /// Built once on first Value access. Both CheckOrganizationType and GetTopOrgOrgType
        /// compare against it, so the external type lookup hits OrganizationTypeHandler only once
        /// per instance.
        /// </summary>
        private Lazy<OrganizationTypeObject> ExternalPartiesOrganizationType;
        /// <summary>
        /// The first Value access runs GetExternalTopOrganizationId. Because Lazy&lt;T&gt; built
        /// from a factory caches a thrown exception, a missing or duplicated external top
        /// organization makes every later access on this instance throw the same exception.
        /// </summary>
        private Lazy<int> ExternalPartiesTopOrganization;
        /// <summary>
        /// OBSOLET! use DI/Resolve instead
        /// </summary>
        /// Please do not use this constructor, as it will be made private later. Please use Resolve<OurInterface> for code calling this constructor.
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("Use IEsdhOrganizationHandler by DI/Resolve")]
        public EsdhOrganizationHandler()
        {
            // Binds the localizer used by the _ field, so message formatting is available before
            // any other member runs.
            _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
            // Wrapping the lookups in lambdas defers both database reads until an email check or a
            // type check first needs them, so constructing the handler runs no queries.
            ExternalPartiesOrganizationType = new Lazy<OrganizationTypeObject>(() => { return OrganizationTypeHandler.GetExternalPartyOrgType(); });
            ExternalPartiesTopOrganization = new Lazy<int>(() => { return GetExternalTopOrganizationId(); });
        }

        /// <summary>
        /// Only plain internal organizations get a list: distribution lists, external and private
        /// parties return null. The new list is created under the authority of org, not under org
        /// itself, and a single criteria row links it to the employees of org. The DocId of org
        /// must already be set, which is why Create calls this only after the insert.
        /// </summary>
        private EsdhParty CreateDistributionListForOrganization(EsdhParty org, EsdhUserInfo uinf, OrganizationTypeObject organizationType, bool creatingUnit = false)
        {
            // All four flags must hold. For example, an external party with IsOrganization true
            // still returns null here.
            if (org.IsOrganization && !org.IsDistributionList && !org.IsExternal && !org.IsPrivate)
            {
                // The order of the returned list decides which contact-group type is "first" in
                // the loop below.
                List<OrganizationTypeObject> organizationTypes = OrganizationTypeHandler.GetOrganizationTypes();
                EsdhParty esdhDistributionList = new EsdhParty();
                esdhDistributionList.Name = org.Name;
                esdhDistributionList.IsDistributionList = true;
                // Find first contact group
                foreach (OrganizationTypeObject otto in organizationTypes)
                {
                    // If no type is a contact group, OrganizationType stays as initialized on the
                    // new party, and the type check inside Create decides what happens.
                    if (otto.IsContactGroup)
                    {
                        esdhDistributionList.OrganizationType = otto.Name;
                        break;
                    }
                }
                // Create the DL-org

                int? authorityDocId = GetParentAuthorityOrgId((int)org.DocId);
                // GetParentAuthorityOrgId returns null when the function gives no int, so
                // authorityDocId.Value on the next line would throw InvalidOperationException.
                // This flag is passed positionally into the avoidDLPrivilegeCheck parameter of
                // Create. For decentral or team types that skips the distribution-list-editor
                // privilege check in AssertCanCreatePartyHere.
                bool showFullParentTree = organizationType.IsDecentral || organizationType.IsTeam;
                // Recursing into Create applies the full validation and insert pipeline to the
                // list, including its own domain event. The returned party supplies the DocId that
                // the criteria below point to.
                EsdhParty dlEsdhParty = Create(authorityDocId.Value, esdhDistributionList, uinf, showFullParentTree, creatingUnit: creatingUnit);

                // Create criteria for DCL
                List<DistributionListCriteria> criteriaList = new List<DistributionListCriteria>();
                // The criteria take employees of org only: sub-organizations are left out and
                // their mailboxes are excluded. A null RoleType applies no role filter in this
                // criteria object.
                DistributionListCriteria dlc = new DistributionListCriteria()
                {
                    IncludeEmployees = true,
                    IncludeSubOrganizations = false,
                    ExcludeSubOrganizationMailBoxes = true,
                    DistributionListId = (int)dlEsdhParty.DocId,
                    CriteriaDocId = (int)org.DocId,
                    RoleType = null
                };
                criteriaList.Add(dlc);

                // The handler is built with the same user info, so the criteria are written on
                // behalf of the user who created the organization.
                DistributionListHandler dlh = new DistributionListHandler(uinf);
                dlh.CreateCriterias(criteriaList);
                return dlEsdhParty;
            }
            // Create ignores the return value, so null simply means no list was made.
            return null;
        }

        /// <summary>
        /// Check if there is already another party with the given title within the given organizations authority
        /// </summary>
        /// <param name="title">Title of party to check</param>
        /// <param name="ValidateOrgId">Id of organization that of authority it is inside it to check</param>
        public void ValidateUniqueOrganizationName(string title, int ValidateOrgId)
        {
            // Uniqueness is enforced unless the app setting is exactly the string "true". A
            // missing setting, "True" or any other value keeps validation on, because the
            // comparison is ordinal and case-sensitive.
            bool validateUniqueName = ConfigurationManager.AppSettings["AllowSameNameForMultipleOrganizations"] != "true";
            if (!validateUniqueName) return;

            // Looks for an active operational or team organization with this title whose
            // authority, as computed by GetOrganizationPartyAuthorityId, equals the authority of
            // the given id. Create passes the parent id and Update passes the organization's own
            // id; both resolve to the same authority. The query does not exclude the organization
            // itself, so Update calls this only when the name actually changed.
            string sql = @"select 1 from organization 
              join organizationtype orgtype on orgtype.name=organization.organizationType
             where doctitle=@param1 and (isoperational=1 or isteam=1) and docactive=1 
               and dbo.GetOrganizationPartyAuthorityId(organizationId)=dbo.GetOrganizationPartyAuthorityId(@param2)";
            DBHandler dbStream = new DBHandler();

            // DBHandler binds positional arguments to @param1 and @param2 in order, so title must
            // come before ValidateOrgId.
            DataTable dt = dbStream.SqlQuery(sql, title, ValidateOrgId).Tables[0];
            // A single matching row is enough to reject the name; the count of duplicates is not
            // used.
            if (dt.Rows.Count > 0) throw new ValidationException(_("There is already an organization with the name '{0}'", title));

        }

        /// <summary>
        /// Executes an action and handles a unique synchronization key violation exception as a validation error message
        /// </summary>
        /// <param name="a">Action to handle exceptions in</param>
        /// <param name="synchronizationKey">Synchronization key to present for the user in case of a constraint error</param>
        private void HandleSyncKeyUniqueViolationAsValidationException(Action a, string synchronizationKey)
        {
            // Wraps the action in a Func<bool> so that one generic implementation holds the
            // exception filter. The true it returns is discarded.
            HandleSyncKeyUniqueViolationAsValidationException(
                    () => { 
                            a();
                            return true;
                          }, synchronizationKey
            );
        }

        /// <summary>
        /// Executes a function and handles a unique synchronization key violation exception as a validation error message
        /// </summary>
        /// <param name="f">Function to handle exceptions in</param>
        /// <param name="synchronizationKey">Synchronization key to present for the user in case of a constraint error</param>
        private T HandleSyncKeyUniqueViolationAsValidationException<T>(Func<T> f, string synchronizationKey)
        {
            // The when filter lets only matching SqlExceptions be translated. Any other exception,
            // including other SQL constraint errors, propagates unchanged.
            try
            {
                return f();
            }
            catch (SqlException e) when (IsViolationOfUniqueSyncKeyConstraint(e))
            {
                // The new exception carries only the localized message; the original SqlException
                // is not attached as an inner exception.
                throw new ValidationException(_("The synchronization key '{0}' is already in use on another entity", synchronizationKey));
            }
        }

        /// <summary>
        /// Checks if an exception is a unique synchronization constraint violation
        /// Unfortunately this is very manual since we lose information about the constraint violation
        /// </summary>
        /// <param name="e">Expection to check</param>
        private bool IsViolationOfUniqueSyncKeyConstraint(Exception e)
        {
            // Both parts must match: DBHandler must classify the error as a duplicate-key
            // violation, and the server message must contain "SynchronizationKey". That makes the
            // check depend on the constraint or index name appearing in the error text.
            return DBHandler.IsViolationOfAnyDuplicateConstraint(e) && e.Message.Contains("SynchronizationKey");
        }

        /// <summary>
        /// Resolves the top organization type once and shares it between both checks. Each check
        /// returns early unless that top type is external, so internal organizations pass through
        /// with no further queries.
        /// </summary>
        public void ValidateUniqueEmailAndEmailDomain(int topOrganizationId, EsdhParty esdhparty, OrganizationTypeObject organizationType, EsdhUserInfo uinf)
        {
            // For the external top id this is served from the lazy cache; otherwise it costs one
            // row fetch plus a type lookup.
            OrganizationTypeObject topOrganizationType = GetTopOrgOrgType(topOrganizationId);

            ValidateUniqueEmail(esdhparty, topOrganizationType, organizationType, uinf);
            ValidateEmailDomain(esdhparty, topOrganizationType, organizationType, uinf);
        }

        private OrganizationTypeObject GetTopOrgOrgType(int topOrganizationId)
        {
            // Reading ExternalPartiesTopOrganization.Value runs the external-top query on first
            // use, so this line can throw even when topOrganizationId belongs to an internal tree.
            if (topOrganizationId == ExternalPartiesTopOrganization.Value)
            {
                return ExternalPartiesOrganizationType.Value;
            }
            else
            {
                OrganizationAPI orgAPI = new OrganizationAPI();
                DataRow topOrg = orgAPI.Get(topOrganizationId);

                // The as-cast turns DBNull into null, which is then passed straight to the type
                // lookup.
                string topOrgTypeName = topOrg["OrganizationType"] as string;
                return OrganizationTypeHandler.GetOrganizationType(topOrgTypeName);
            }
        }

        /// <summary>
        /// Rejects an email already used by another party when the new or edited party sits under
        /// an external top organization. Cheap existence checks run first, and only then are
        /// candidate parties loaded, filtered and reported.
        /// </summary>
        private void ValidateUniqueEmail(EsdhParty esdhparty, OrganizationTypeObject topOrganizationType, OrganizationTypeObject organizationType, EsdhUserInfo uinf)
        {
            // Validation runs only when all four hold: the setting forbids shared emails, the top
            // type is external, the party type is not a contact group, and an email is present.
            // For example, an external contact group skips every check below.
            bool externalPartyCannotBelongToBase = !(bool)EsdhPartyAppSettings.AllowSameEmailForMultipleParties && topOrganizationType.IsExternal && !organizationType.IsContactGroup && !string.IsNullOrEmpty(esdhparty.EMail);
            if (!externalPartyCannotBelongToBase) return;

            // A single UNION query across organization, user and extra-email tables. If it finds
            // nothing, no party lookup is needed.
            if (!EmailInUseOnBaseLevel(esdhparty.EMail)) return;

            // A hit among extra emails rejects the address at once, before any private/non-private
            // filtering is applied.
            ExtraEmailHandler extraEmailHandler = new ExtraEmailHandler(uinf);
            if (extraEmailHandler.ExtraEmailExistsWithEmail(esdhparty.EMail))
                throw new ValidationException(_("You can not set the Email address to '{0}', the email address already exist on an 'Extra email'. Only unique Email addresses can be used.", esdhparty.EMail));

            // The party name, or the email when the name is null, is passed along with the email
            // to the search.
            var partiesWithSameEmail = EsdhPartyHandler.GetPartiesFromEmail(esdhparty.EMail, esdhparty.Name ?? esdhparty.EMail, true, false, uinf);

            // The filter that follows keeps every candidate when the party counts as private. For
            // a new party that means the top type is private; for an existing one, its own
            // IsPrivate flag. Otherwise it keeps only non-private candidates. For example, a new
            // non-private party under a non-private external top ignores private candidates with
            // the same email.
            if (partiesWithSameEmail != null && partiesWithSameEmail.Count > 0)
            {
                // Private external parties does not have access restriction, so they can have the same email as other parties
                partiesWithSameEmail = partiesWithSameEmail.FindAll(i => ((!esdhparty.DocId.HasValue ? topOrganizationType.IsPrivate : esdhparty.IsPrivate) || (!esdhparty.IsPrivate && !i.IsPrivate)));

                // On update, this drops the party itself and any candidate without a DocId, so a
                // party never collides with its own stored email.
                if (partiesWithSameEmail.Count > 0 && esdhparty.DocId != null)
                    partiesWithSameEmail = partiesWithSameEmail.FindAll(i => i.DocId != null && i.DocId.Value != esdhparty.DocId.Value);

                // The DocId comparison again excludes the party itself. This matters for new
                // parties, whose null DocId was not filtered above.
                if (partiesWithSameEmail.Count > 0 && partiesWithSameEmail[0].DocId != esdhparty.DocId)
                {
                    // Private matches sort before non-private ones, so the message names a private
                    // party whenever one exists. List.Sort is unstable, so the order among equal
                    // items is not kept.
                    partiesWithSameEmail.Sort((a, b) =>
                    {
                        if (a.IsPrivate && !b.IsPrivate)
                            return -1;
                        else if (!a.IsPrivate && b.IsPrivate)
                            return 1;

                        return 0;
                    });
                    // If every remaining match is inactive, a dedicated exception type carries the
                    // same message, letting callers tell a collision with inactive parties apart
                    // from one with active parties.
                    if(partiesWithSameEmail.TrueForAll(p => !p.PartyActive))
                        throw new UniqueEmailOnInactivePartyValidationException(_("You can not set the Email address to '{0}', the Email address already exist on the party '{1}' with id:{2}. Only unique Email addresses can be used.", esdhparty.EMail, partiesWithSameEmail[0].Name, partiesWithSameEmail[0].DocSearchId));
                    throw new ValidationException(_("You can not set the Email address to '{0}', the Email address already exist on the party '{1}' with id:{2}. Only unique Email addresses can be used.", esdhparty.EMail, partiesWithSameEmail[0].Name, partiesWithSameEmail[0].DocSearchId));
                }
            }
        }

        /// <summary>
        /// Enforces that at most one external party claims a given email domain through
        /// EmailDomainMatching. It uses the same private filtering and the same self-exclusion as
        /// ValidateUniqueEmail.
        /// </summary>
        private void ValidateEmailDomain(EsdhParty esdhparty, OrganizationTypeObject topOrganizationType, OrganizationTypeObject organizationType, EsdhUserInfo uinf)
        {
            if (topOrganizationType.IsExternal && !organizationType.IsContactGroup)
            {
                // Runs only when this party claims its domain; SetEmailDomain has already cleared
                // the flag and the domain when the email was unusable.
                if (esdhparty.EmailDomainMatching && !string.IsNullOrEmpty(esdhparty.EMailDomain))
                {
                    // The domain is bound as a parameter, but LIKE still treats any % or _ in it
                    // as a wildcard.
                    string filterEmaildomain = "emaildomain LIKE @emaildomain";
                    var filterParams = new Dictionary<string, object>();
                    filterParams["@emaildomain"] = esdhparty.EMailDomain;

                    // Searches parties that are external relative to the user's authority, passing
                    // the filter text and its parameter dictionary to the registry query.
                    var registryParties = EsdhPartyHandler.GetPartiesFromPartyRegistry(GetAllPartiesSelectionType.ExternalToCurrentAuthority,
                        uinf.AuthorityId, true, null, null, filterEmaildomain, null, null, null, Array.Empty<string>(),
                        null, true, filterParams, uinf);
                    // Same rule as in ValidateUniqueEmail: private parties may share a domain,
                    // while non-private parties conflict only with non-private ones.
                    registryParties = registryParties.FindAll(i => ((!esdhparty.DocId.HasValue ? topOrganizationType.IsPrivate : esdhparty.IsPrivate) || (!esdhparty.IsPrivate && !i.IsPrivate)));

                    if (registryParties.Count > 0 && esdhparty.DocId != null)
                        registryParties = registryParties.FindAll(i => i.DocId != null && i.DocId.Value != esdhparty.DocId.Value);

                    if (registryParties.Count > 0 && registryParties[0].DocId != esdhparty.DocId)
                    {
                        registryParties.Sort((a, b) =>
                        {
                            if (a.IsPrivate && !b.IsPrivate)
                                return -1;
                            else if (!a.IsPrivate && b.IsPrivate)
                                return 1;

                            return 0;
                        });
                        // The message is built from two separately localized sentences joined by a
                        // blank line; only the second names the conflicting party.
                        var message = _("Only one party can have the setting 'E-mail domain belongs to party'");
                        message += "\n\n" + _("The 'Email domain' of the party matches the 'Email domain' of the existing party '{0}' with id:{1}.",
                            registryParties[0].DisplayTitle, registryParties[0].DocSearchId);
                        throw new ValidationException(message);
                    }
                }
            }
        }

        /// <param name="parentOrg">DataRow of parent organization (provided it has already been retrieved) - optional</param>
        public EsdhParty Create(int parentOrganizationId, EsdhParty esdhparty, EsdhUserInfo uinf, bool avoidDLPrivilegeCheck = false, Hashtable extraColumns = null, bool creatingUnit = false, bool copyAccessRestrictionFromParent = true,
            bool isTeam = false, bool skipAuthorityLicenseCheck = true, string accessGroupTrustCodeSynchronizationKey = null, bool refreshFromDatabaseAfterCreate = true, DataRow parentOrg = null, RolePrivilege controlledPrivilege = null, bool isDelayedSecurityGroup = false)
        {
            // Create runs these steps in order: load and check the parent, resolve the type, check
            // license and privileges, normalize CVRCPR and email, apply the allowed-below rule,
            // build the column hashtable, provision a folder or security group, check name,
            // restriction and email, insert, then post-insert steps and the event. A null party is
            // rejected before any database work.
            Condition.Requires(esdhparty, "esdhparty").IsNotNull();

            OrganizationAPI organizationApi = new OrganizationAPI();
            // Callers may pass an already fetched parent row to save a query. It must be the row
            // for parentOrganizationId, because later steps read both the row and the id.
            if (parentOrg == null)
                parentOrg = organizationApi.Get(parentOrganizationId);

            // The cast requires docActive to be a non-null int column. Any 0 blocks creation under
            // that parent.
            if ((int)parentOrg["docActive"] == 0)
                throw new ValidationException(_("Cannot create new parties below a deactivated party node"));

            // Resolving the type this early lets the license check, privilege checks and
            // provisioning branches below all depend on its flags.
            OrganizationTypeObject organizationType = CheckOrganizationType(esdhparty);

            // skipAuthorityLicenseCheck defaults to true, so the authority-count limit is enforced
            // only when a caller explicitly passes false.
            if (!skipAuthorityLicenseCheck)
                AssertNumberOfAuthoritiesLicenseCheck(organizationType);

            // System users bypass every privilege rule in AssertCanCreatePartyHere.
            if (!uinf.IsSystemUser)
                AssertCanCreatePartyHere(parentOrganizationId, esdhparty, uinf, avoidDLPrivilegeCheck, creatingUnit, isTeam, parentOrg, organizationType);

            // Validation runs on the value as supplied; the hyphen is removed only afterwards, so
            // the stored form never contains it.
            if (!CPRCVRUtility.IsValidCprNumber(esdhparty.CVRCPR))
                throw new ValidationException(_("Invalid CPR/CVR format\nValid formats\n{0}", CPRCVRUtility.CprCvrFormatTitle));

            esdhparty.CVRCPR = CPRUtility.StripCPRHyphen(esdhparty.CVRCPR);
            // Email normalization must finish before SetEmailDomain derives EMailDomain from it,
            // and both must run before ValidateUniqueEmailAndEmailDomain reads those fields.
            esdhparty.TrimAndValidateEmailAndAccounts();
            SetEmailDomain(esdhparty);

            // External types skip the allowed-below rule entirely, so they can be placed under any
            // active parent that passes the other checks.
            if (!organizationType.IsExternal)
            {
                // The allowed types are computed from the parent's type name and the user.
                var allowedBelow = OrganizationTypeHandler.GetOrganizationTypesAllowedBelow((string)parentOrg["organizationType"], uinf, false, 0);
                // The type name must match exactly; a difference in case counts as not allowed.
                if (allowedBelow.Find(otto => otto.Name == esdhparty.OrganizationType) == null)
                {
                    // This is an ArgumentException rather than a ValidationException, so callers
                    // that only catch validation errors will not handle it.
                    throw new ArgumentException(_("Organization type {0} not allowed below {1}", esdhparty.OrganizationType, (string)parentOrg["organizationType"]));
                }
            }

            // create the suborganization
            Hashtable newOrg = esdhparty.GetOrganizationHashtable();
            // Extra columns overwrite any same-named keys that GetOrganizationHashtable produced,
            // so callers can force column values the party object does not carry.
            if(extraColumns != null)
            {
                foreach (object key in extraColumns.Keys)
                    newOrg[key] = extraColumns[key];
            }

            // Access groups get a new group and membership trust code, whose ids go into newOrg.
            // Authorities, operational units and teams get a folder node instead. Other types get
            // neither.
            if (organizationType.IsAccessGroup)
            {
                CreateGroupAndTrustCodeForSecurityGroup(newOrg, esdhparty.Name, parentOrganizationId, accessGroupTrustCodeSynchronizationKey, uinf, controlledPrivilege, isDelayedSecurityGroup);
            }
            else if (organizationType.IsAuthority || organizationType.IsOperational || organizationType.IsTeam)
            {
                // Folder creation runs under impersonation of uinf. The cast to long below throws
                // if the parent has no organizationFolderNode.
                CurrentUser.Session.Impersonate(uinf, _ =>
                {
                    long p_organizationsFolderNode = (long)parentOrg["organizationFolderNode"];

                    // The handler creates the folder under the parent's folder and may return up
                    // to three access group ids. A column is set only for each id that is
                    // returned.
                    long organizationFolderNode = new EsdhOrganizationFolderHandler().Create(p_organizationsFolderNode, esdhparty.Name, organizationType.IsAuthority, organizationType.IsOperational || organizationType.IsTeam, out int? accessGroupId, out int? readAccessGroupId, out int? accessAllGroupId);
                    newOrg["organizationFolderNode"] = organizationFolderNode;
                    if (accessGroupId.HasValue)
                        newOrg["accessGroupId"] = accessGroupId.Value;
                    if (readAccessGroupId.HasValue)
                        newOrg["readAccessGroupId"] = readAccessGroupId.Value;
                    if (accessAllGroupId.HasValue)
                        newOrg["accessAllGroupId"] = accessAllGroupId.Value;
                });
            }

            // The check is scoped to the parent's authority, which is the same authority the new
            // unit will belong to.
            if (organizationType.IsOperational || organizationType.IsTeam)
            {
                ValidateUniqueOrganizationName(esdhparty.Name, parentOrganizationId);
            }

            // External parties inherit the parent's access restriction unless the caller already
            // set one, and copyAccessRestrictionFromParent defaults to true. The raw row value,
            // which may be DBNull, goes into the hashtable; the party property gets null for
            // DBNull.
            if (copyAccessRestrictionFromParent && organizationType.IsExternal && esdhparty.AccessRestrictedToUnitId == null)
            {
                esdhparty.AccessRestrictedToUnitId = parentOrg["AccessRestrictedToUnitId"] != DBNull.Value ? (int?)parentOrg["AccessRestrictedToUnitId"] : null;
                newOrg["AccessRestrictedToUnitId"] = parentOrg["AccessRestrictedToUnitId"];
            }

            // The parent's top organization id doubles as the new party's top organization, since
            // the new party has not been inserted yet.
            ValidateUniqueEmailAndEmailDomain((int)parentOrg["organizationTopOrgId"], esdhparty, organizationType, uinf);

            // A duplicate synchronization key surfaces as a validation message naming the key; any
            // other insert failure propagates.
            int docId = HandleSyncKeyUniqueViolationAsValidationException(() => organizationApi.InsertSubOrganization(newOrg, parentOrg), esdhparty.SynchronizationKey);

            // DocId is written back into the caller's object. The distribution list step below
            // needs it, and when refresh is off this object is what the method returns.
            esdhparty.DocId = docId;

            // New authorities get default mail subject settings. The {IdNr} token is passed as
            // literal text to the settings service.
            if (organizationType.IsAuthority)
                new MailSubjectSettingsService(uinf).SaveSettings(docId, " (Id nr.: {IdNr})", true, true, true);

            // The returned list party is discarded; the list is linked to this organization only
            // through its criteria row.
            if (organizationType.IsOperational || organizationType.IsDecentral || organizationType.IsTeam)//Team must have DL
                CreateDistributionListForOrganization(esdhparty, uinf, organizationType, creatingUnit);

            EsdhParty esdhpartyNew = null;
            // When refreshed, access groups are read through the security group view and all other
            // types from the party registry. Type is copied over because the caller's value is
            // kept on the returned object.
            if (refreshFromDatabaseAfterCreate)
            {
                esdhpartyNew = organizationType.IsAccessGroup ?
                    EsdhPartyHandler.GetSecurityGroupAsEsdhParty(docId, uinf) :
                    EsdhPartyHandler.GetPartyFromPartyRegistry(docId, uinf);

                if(esdhpartyNew != null)
                    esdhpartyNew.Type = esdhparty.Type;
            }
            // If refresh is off or finds nothing, the caller's own object, now carrying the DocId,
            // is what gets returned and reported.
            var updated = esdhpartyNew ?? esdhparty;

            // Raised only after the insert, mail settings and distribution list have all
            // succeeded, so event handlers see a fully created organization.
            PrivaVia.Utility.DomainEvents.Raise(new OrganizationCreatedDomainEvent(uinf, updated));

            return updated;
        }

        /// <summary>
        /// The external type is matched by name against the cached value before any general lookup.
        /// A null lookup result becomes ArgumentException, so callers always get a non-null type
        /// back.
        /// </summary>
        private OrganizationTypeObject CheckOrganizationType(EsdhParty esdhparty)
        {
            if (esdhparty.OrganizationType == ExternalPartiesOrganizationType.Value.Name)
                return ExternalPartiesOrganizationType.Value;

            OrganizationTypeObject organizationType = OrganizationTypeHandler.GetOrganizationType(esdhparty.OrganizationType);



            if (organizationType == null)
                throw new ArgumentException(_("Organization type must be set"));

            return organizationType;
        }

        private void AssertCanCreatePartyHere(int parentOrganizationId, EsdhParty esdhparty, EsdhUserInfo uinf, bool avoidDLPrivilegeCheck, bool creatingUnit, bool isTeam, DataRow parentOrg, OrganizationTypeObject organizationType)
        {
            // System users and users with existing privileges are always allowed
            var ep = new ExternalPartyService().GetExternalParty(parentOrganizationId);
            // Creation is allowed outright when the parent is an external party that owns the
            // domain of the new party's email, or when the user can edit the parent. The
            // null-conditional chain treats a missing external party as not owning the domain.
            // Only when both fail do the type-specific rules below apply.
            if (!(ep?.OwnsDomain(esdhparty?.DomainPartOfEmail) ?? false) && !EsdhPartyHandler.CanUserEditParty(parentOrganizationId, uinf, creatingUnit, isTeam))
            {
                // Distribution lists need the DistributionListEditor privilege, unless the caller
                // set avoidDLPrivilegeCheck, as CreateDistributionListForOrganization does for
                // decentral and team types.
                if (esdhparty.IsDistributionList)
                {
                    if (!avoidDLPrivilegeCheck && !new RolePrivilegeHandler(uinf).HasUserPrivilege(RolePrivilege.PrivilegeTypeType.DistributionListEditor))
                        throw new AccessDeniedException(_("You are not allowed to create distributionlists"));
                }
                else if (creatingUnit)
                {
                    // Decentral units accept either a decentral unit administrator above the
                    // parent or a general UnitAdministrator privilege. Other unit types require
                    // OrganizationAdministrator.
                    if (organizationType.IsDecentral)
                    {
                        // The new unit's type name is passed, so this checks whether the user
                        // holds UnitAdministrator above the parent and whether the type being
                        // created is decentral.
                        if (!DecentralUnitAdminCanEditOrg(parentOrganizationId, organizationType.Name, uinf) && !uinf.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.UnitAdministrator))
                            throw new MissingPrivilegeException(_("You do not have the rights for creating a decentral unit under {0}", (string)parentOrg["docTitle"]), missingPrivilege: RolePrivilege.PrivilegeTypeType.UnitAdministrator);
                    }
                    else
                    {
                        if (!uinf.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.OrganizationAdministrator))
                            throw new MissingPrivilegeException(_("You are not allowed to create units"), missingPrivilege: RolePrivilege.PrivilegeTypeType.OrganizationAdministrator);
                    }
                }
                else if (esdhparty.IsAccessGroup)
                {
                    // Access groups defer entirely to the security group rules, which throw if
                    // creation is not allowed.
                    SecurityGroupBusinessLogic.AssertCanCreate(uinf);
                }
                else
                {
                    // Any other party type, for example an external party under a parent the user
                    // cannot edit, is refused.
                    throw new AccessDeniedException(_("You are not allowed to create new units or external parties"));
                }
            }
        }

        /// <summary>
        /// Create passes the parent organization id as authorityId, so the duplicate-name check and
        /// the trust code are scoped to that id. The new group id and trust code id are written
        /// into newOrg, so the inserted organization row references both.
        /// </summary>
        private void CreateGroupAndTrustCodeForSecurityGroup(Hashtable newOrg, string groupName, int authorityId, string trustCodeSynhronizationKey, EsdhUserInfo uinf, RolePrivilege controlledPrivilege = null, bool isDelayedSecurityGroup = false)
        {
            // The duplicate-name check runs before anything is created, so a clash leaves no group
            // or trust code behind.
            SecurityGroupHandler securityGroupHandler = new SecurityGroupHandler();
            // Create new security group
            if (securityGroupHandler.SecurityGroupExistsInAuthority(authorityId, groupName))
                throw new ValidationException(_("Security group '{0}' already exist", groupName));

            // The group description is plain, non-localized text built from the group name.
            int groupId = GroupHandler.CreateGroup(groupName, "Access group for " + groupName);
            EmployeeHandler.CreateEmployeeGroup(0, groupId);
            // Create the membership trust code
            var trustCode = new TrustCodeObject
            {
                TrustName = _("Member of {0}", groupName),
                TrustCategory = "SecurityGroupMember",
                TrustActive = true,
                SynchronizationKey = trustCodeSynhronizationKey,
            };

            // Only the Id of the created trust code is kept. The controlledPrivilege and delayed
            // flags are passed through unchanged.
            int trustId = new MembershipEsdhApi(uinf).CreateSecurityGroupMemberTrustCode(trustCode, groupId, authorityId, controlledPrivilege, isDelayedSecurityGroup).Id;

            newOrg["accessGroupId"] = groupId;
            newOrg["GroupMemberTrustId"] = trustId;
        }

        /// <summary>
        /// Only authorities are counted. Creation is allowed while the active authority count is
        /// strictly below the licensed number. For example, with 3 licensed and 3 active it throws;
        /// with 2 active it proceeds and the new one becomes the third.
        /// </summary>
        private void AssertNumberOfAuthoritiesLicenseCheck(OrganizationTypeObject organizationType)
        {
            if (organizationType.IsAuthority)
            {
                int numberOfAuthorities = GetNumberOfAuthorities();
                if ( ! (numberOfAuthorities < LicenseInformation.AllowedNumberOfAuthoritiesLicensed ))
                    throw new ValidationException(_("The authority could not be created. You do not have license to create additional authorities.", LicenseInformation.AllowedNumberOfAuthoritiesLicensed));
            }
        }

        
        /// <param name="esdhparty">Party containing values to set</param>
        /// <param name="uinf">Active user</param>
        /// <param name="updateFromCPR">Bolean True if the party must be updated from the attached CPR</param>
        public void Update(EsdhParty esdhparty, EsdhUserInfo uinf, bool updateFromCPR = false, EsdhParty originalParty = null,
            Hashtable extraColumns = null)
        {
            // Update runs these steps in order: permission checks, email and domain normalization,
            // name and email validation, mailbox-privilege checks, CVRCPR checks, then the column
            // update, group rename and event. When no original is supplied, it is reloaded, which
            // requires esdhparty.DocId to be set; that original is the baseline for every change
            // check below.
            if(originalParty == null)
                originalParty = EsdhPartyHandler.GetPartyFromPartyRegistry(esdhparty.DocId.Value, null, uinf, false, false, false, false);

            // The type check uses the stored party rather than the incoming one, so a caller
            // cannot pass a user off as an organization.
            if (!originalParty.IsOrganization)
                throw new Exception("Organization.Update called with a user");

            // Allowed for system users, users who can edit the party, or decentral unit
            // administrators above it. Access groups skip this gate and are checked by the
            // security group rules on the next lines.
            if (!uinf.IsSystemUser && !EsdhPartyHandler.CanUserEditParty(esdhparty.DocId.Value, uinf, false, esdhparty.IsTeam) && !DecentralUnitAdminCanEditOrg(esdhparty.DocId.Value, esdhparty.OrganizationType, uinf) && !esdhparty.IsAccessGroup)
            {
                throw new AccessDeniedException(_("You are not allowed to update units or external parties"));
            }

            // Access group edits are governed only by these rules, not by party edit rights.
            if (esdhparty.IsAccessGroup)
                SecurityGroupBusinessLogic.AssertCanEdit(uinf);

            // Must run before the email comparisons below, since SetEmailDomain may clear
            // EmailDomainMatching and EMailDomain on the incoming party.
            esdhparty.TrimAndValidateEmailAndAccounts();
            SetEmailDomain(esdhparty);
            OrganizationTypeObject organizationType = CheckOrganizationType(esdhparty);
            // Name changes are compared ignoring case, so changing only capitalization skips the
            // uniqueness query. The own id is passed, which resolves to the same authority as the
            // organization.
            if ((organizationType.IsOperational || organizationType.IsTeam) && esdhparty.Name.ToLower() != originalParty.Name.ToLower())
            {
                ValidateUniqueOrganizationName(esdhparty.Name, esdhparty.DocId.Value);
            }

            // Email validation runs only when the domain flag, the domain or the email changed, so
            // unchanged parties are not re-rejected by older duplicates.
            if (originalParty.EmailDomainMatching != esdhparty.EmailDomainMatching ||
                originalParty.EMailDomain != esdhparty.EMailDomain || originalParty.EMail != esdhparty.EMail)
            {
                // The top organization is looked up from the stored hierarchy, since the party
                // object itself does not carry it here.
                int topOrgId = GetIdForTopOrganization(esdhparty.DocId.Value);

                ValidateUniqueEmailAndEmailDomain(topOrgId, esdhparty, organizationType, uinf);
            }

            // True when the mail server address, the mail account id or the email differs from the
            // stored party.
            bool emailAccountOrServerChanged = EmailAccountOrServerSettingsChanged(originalParty, esdhparty);

            // These flags catch only a false-to-true change. Switching a mailbox option off needs
            // no extra privilege.
            bool changedCheckMail = !originalParty.CheckMailBox && esdhparty.CheckMailBox;
            bool changedAlwaysUseMail = !originalParty.AlwaysUseMailBox && esdhparty.AlwaysUseMailBox;

            // Mailbox settings need full edit rights; a decentral unit administrator who passed
            // the earlier check is still refused. For example, turning CheckMailBox on, or
            // changing the server while AlwaysUseMailBox is on, requires CanUserEditParty.
            if ((emailAccountOrServerChanged && (esdhparty.CheckMailBox || esdhparty.AlwaysUseMailBox))
                || changedCheckMail || changedAlwaysUseMail)
            {
                if (!EsdhPartyHandler.CanUserEditParty(esdhparty.DocId.Value, uinf, false, esdhparty.IsTeam))
                {
                    throw new AccessDeniedException(_("You are not allowed to set 'Check E-mail' or 'Always use mailbox'"));
                }
            }


            // The same CVRCPR validation and hyphen stripping as in Create, so stored values have
            // one form.
            if (!CPRCVRUtility.IsValidCprNumber(esdhparty.CVRCPR))
                throw new ValidationException(_("Invalid CPR/CVR format\nValid formats\n{0}", CPRCVRUtility.CprCvrFormatTitle));

            esdhparty.CVRCPR = CPRUtility.StripCPRHyphen(esdhparty.CVRCPR);

            // Extra columns overwrite generated keys, as in Create.
            Hashtable hash = esdhparty.GetOrganizationHashtable();
            if(extraColumns != null)
            {
                foreach (object key in extraColumns.Keys)
                    hash[key] = extraColumns[key];
            }
            
            // protectedAddress is written only when the update comes from the CPR source;
            // otherwise the stored value is kept.
            if (!updateFromCPR)
                hash.Remove("protectedAddress");

            // Removing the type column means an organization's type can never be changed through
            // Update.
            hash.Remove("organizationType");
            // Any duplicate synchronization key becomes a validation message, as on insert.
            HandleSyncKeyUniqueViolationAsValidationException(() => new OrganizationAPI().Update(esdhparty.DocId.Value, hash), esdhparty.SynchronizationKey);

            // This comparison is case-sensitive, unlike the uniqueness check above, so a change in
            // capitalization alone still renames the access group.
            if (esdhparty.Name != originalParty.Name)
                GroupHandler.UpdateGroupNameForOrganizationAccessGroup(esdhparty.DocId.Value, esdhparty.Name);
            PrivaVia.Utility.DomainEvents.Raise(new OrganizationModifiedDomainEvent(uinf, esdhparty));
        }

        /// <summary>
        /// Each of the three compared fields, changed on its own, counts as a mail account change.
        /// </summary>
        private bool EmailAccountOrServerSettingsChanged(EsdhParty originalParty, EsdhParty esdhParty) => originalParty.MailServerAddress != esdhParty.MailServerAddress || originalParty.MailServerAccountId != esdhParty.MailServerAccountId || originalParty.EMail != esdhParty.EMail;

        /// <summary>
        /// Derives EMailDomain from EMail when EmailDomainMatching is on and the email is valid.
        /// Otherwise it turns matching off and clears the domain, so an invalid or empty email
        /// silently drops the domain claim.
        /// </summary>
        private void SetEmailDomain(EsdhParty esdhparty)
        {
            string messageError = null;
            if (esdhparty.EmailDomainMatching && !string.IsNullOrEmpty(esdhparty.EMail) && StringUtility.Utility.IsValidEMail(esdhparty.EMail, ref messageError))
            {
                // Get domain part of email
                int indx = esdhparty.EMail.IndexOf('@');
                // The domain is the text after the first @.
                esdhparty.EMailDomain = esdhparty.EMail.Substring(indx + 1);
            }
            else
            {
                esdhparty.EmailDomainMatching = false;
                esdhparty.EMailDomain = "";
            }
        }

        /// <summary>
        /// True if any NodeParty row references the organization. DeleteOrDeactivate then refuses a
        /// hard delete.
        /// </summary>
        public bool UsedAsNodeParty(int docId)
        {
            DBHandler dbStream = new DBHandler();
            string selectCommand = "SELECT TOP 1 1 FROM NodeParty WHERE docId = @param1";

            DataTable dataTable = dbStream.SqlQuery(selectCommand, docId).Tables[0];

            return dataTable.Rows.Count > 0;
        }

        /// <summary>
        /// True if the organization's access group grants access on any node other than the
        /// backoffice membership distribution-groups folder type. The enum value is embedded into
        /// the SQL as an integer.
        /// </summary>
        public bool UsedAsSecurityGroup(int docId)
        {
            DBHandler dbStream = new DBHandler();
            string command = $@"SELECT TOP 1 1
                     FROM NodeAccess
                     JOIN OrganizationDetails ON OrganizationDetails.accessGroupId = NodeAccess.groupid
                     JOIN Node ON Node.id = NodeAccess.nodeid
                     WHERE OrganizationDetails.organizationId = @param1
                       AND Node.nodetype != {(int)NodeTypes.BackofficeMembershipDistributionGroupsFolder}";
            DataTable dataTable = dbStream.SqlQuery(command, docId).Tables[0];

            return dataTable.Rows.Count > 0;
        }


        /// <summary>
        /// Find out how many subs organization and employess under a organisation
        /// </summary>
        /// <param name="docId">Organization that should be checked</param>
        /// <param name="has">bool true if organization has subs</param>
        /// <param name="hasActive">bool true if organization has active subs</param>
        public void HasSubParties(int docId, int? withTrustCode, out bool has, out bool hasActive, int maxSubParties, out List<string> subPartyNames, out bool maxSubPartiesExceeded)
        {
            // Runs in two phases. First, current active users with a membership that is running
            // now (optionally with one trust code), united with active direct child organizations.
            // Any row sets both flags and lists the names. If that finds nothing, a second query
            // drops the active filters and sets only has. For example, an organization whose only
            // child is deactivated ends with has true, hasActive false and an empty name list.
            has = false;
            hasActive = false;
            subPartyNames = new List<string>();
            maxSubPartiesExceeded = false;

            string additionalTrustCodeFilter = "";

            // The trust code filter applies only to the membership branch of each query, never to
            // child organizations.
            if (withTrustCode != null)
                additionalTrustCodeFilter = " and membership.trustCode = @param2 ";


            DBHandler dbStream = new DBHandler();

            string sql = @"select [User].id, [User].docTitle from [user]
                 join membership on membership.StaffId = [User].StaffId
                 join organization org on org.organizationId = membership.orgId
                 where organizationid=@param1 AND startdate < GETDATE() AND GETDATE() < enddate and [User].docActive=1" + additionalTrustCodeFilter + @"
               union
                 select childOrg.organizationId, childOrg.docTitle  
                   from organization childOrg 
                   where childOrg.organizationParentOrgId =@param1
                     and childOrg.docActive=1";

            DataTable dt;
            // The argument count must match the SQL: @param2 exists only when a trust code was
            // given.
            if(withTrustCode != null)
                dt = dbStream.SqlQuery(sql, docId, withTrustCode.Value).Tables[0];
            else
                dt = dbStream.SqlQuery(sql, docId).Tables[0];

            if (dt.Rows.Count > 0)
            {
                has = true;
                hasActive = true;
                // The name list always holds every returned row. For example, maxSubParties 1 with
                // three rows gives three names and maxSubPartiesExceeded true.
                maxSubPartiesExceeded = dt.Rows.Count > maxSubParties;
                foreach (DataRow row in dt.Rows)
                {
                    subPartyNames.Add((string)row["docTitle"]);
                }
                return;
            }

            // there weren't any direct sub parties and therefor we need to check inside the inactive suborganisations

            sql = @"select TOP 1 [User].id from [user]
                 join membership on membership.StaffId = [User].StaffId
                 join organization org on org.organizationId = membership.orgId
                 where organizationid=@param1 AND startdate < GETDATE() AND GETDATE() < enddate " + additionalTrustCodeFilter + @"
               union
                 select TOP 1 childOrg.organizationId from organization childOrg where childOrg.organizationParentOrgId = @param1 ";

            if (withTrustCode != null)
                dt = dbStream.SqlQuery(sql, docId, withTrustCode.Value).Tables[0];
            else
                dt = dbStream.SqlQuery(sql, docId).Tables[0];

            // The second query's TOP 1 branches only answer whether anything exists, including
            // inactive users and deactivated children; no names are gathered.
            if (dt.Rows.Count > 0)
            {
                has = true;
            }

        }

        /// <summary>
        /// Removes memberships of this organization whose end date has passed, deleting dependent
        /// rows first: their membership event links, then membership created/removed event log rows
        /// left without any link, then the memberships. Memberships still running or not yet
        /// started are untouched.
        /// </summary>
        private void DeleteDeactivatedMemberships(int orgId)
        {
            DBHandler dbStream = new DBHandler();

            // The two event log types are embedded as integers into the IN list of the cleanup
            // statement.
            string membershipEventLogTypes = $"{(int)PrivaVia.Product.F2.Common.EventLog.EventLogDTO.EventLogTypes.MembershipRemoved}, {(int)PrivaVia.Product.F2.Common.EventLog.EventLogDTO.EventLogTypes.MembershipCreated}";
            // Deletes membershipeventlogs and membership with enddate exceeded
            string sql = $@"
        DECLARE @MembershipIds TABLE (MembershipId INT NOT NULL)
        INSERT INTO @MembershipIds
        SELECT Id FROM Membership WHERE OrgId = @orgId AND GETDATE() > EndDate

        DELETE FROM MembershipEventLog WHERE MembershipId IN (SELECT MembershipId FROM @MembershipIds)
        DELETE FROM EventLogBase WHERE EventLogType IN ({membershipEventLogTypes}) AND NOT EXISTS (SELECT 1 FROM MembershipEventLog WHERE EventLogId = EventLogBase.Id)
        DELETE FROM Membership WHERE Id IN (SELECT MembershipId FROM @MembershipIds)";

            // The batch runs as one command, so the table variable survives across all three
            // deletes.
            var cmd = dbStream.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@orgId", orgId);
            dbStream.ExecuteNonQuery(cmd);
        }
        
        /// <summary>
        /// Checks if an organization is used as a replacement for another organization
        /// </summary>
        /// <param name="docId">Id of the organization</param>
        public bool UsedAsReplacedBy(int docId)
        {
            // True if any organization names this one as its replacement, which blocks a hard
            // delete in DeleteOrDeactivate.
            DBHandler dbStream = new DBHandler();
            string selectCommand = "SELECT TOP 1 1 FROM Organization WHERE docReplacedByDocId = @param1";

            DataTable dataTable = dbStream.SqlQuery(selectCommand, docId).Tables[0];

            return dataTable.Rows.Count > 0;
        }


        /// <summary>
        /// Both must hold: the user has UnitAdministrator at a level above docId, and the given
        /// type is decentral. The privilege query runs even when the type is not decentral.
        /// </summary>
        bool DecentralUnitAdminCanEditOrg(int docId, string organizationType, EsdhUserInfo uinf)
        {
            OrganizationTypeObject orgTypeObject = OrganizationTypeHandler.GetOrganizationType(organizationType);
            bool canEdit = new RolePrivilegeHandler(uinf).HasUserPrivilegeAtSuperiorOrgLevel(docId, RolePrivilege.PrivilegeTypeType.UnitAdministrator);
            return canEdit && orgTypeObject.IsDecentral;
        }

        /// <param name="p">The organization that should be deleted or deactivated</param>
        /// <param name="uinf">EsdhUserInfoExtended instance of the user who is either editing or deleting the organization</param>
        /// <param name="deactivateOnly">Boolean to stop the organization to automaticly delete it-self, if there is no subs and no nodes on the organization</param>
        /// <param name="skipCanUserEditPartyCheck">skip the check if user can edit party</param>
        /// <returns>a value typed of DeleteOrDeactivateResult</returns>
        public DeleteOrDeactivateOrganizationResult DeleteOrDeactivate(EsdhParty p, EsdhUserInfo uinf, bool deactivateOnly = false, bool skipCanUserEditPartyCheck = false, int maxSubParties = 1)
        {
            // The result carries the outcome code, the sub-party names, the limit flag and a
            // freshly reloaded party, regardless of which branch runs.
            DeleteOrDeactivateOrganizationResult result = new DeleteOrDeactivateOrganizationResult();

            // First get the new updated p - object
            var existingParty = EsdhPartyHandler.GetPartyFromPartyRegistry(p?.DocId ?? 0, p.MembershipId, uinf, false, false, false, false);
            
            // The caller's object is only used for its ids; all decisions below use this reloaded
            // copy.
            if (existingParty == null)
                throw new ValidationException(_("Cannot find the party you are trying to delete - either it does not exist or it has already been deleted"));

            if (existingParty.DocId == null)
                throw new ArgumentException(_("Party must have a docId"));

            int docId = (int)existingParty.DocId;

            // The same permission gate as Update: edit rights, decentral unit admin, or an access
            // group that is checked by the security group rules below.
            if (!skipCanUserEditPartyCheck && !EsdhPartyHandler.CanUserEditParty(docId, uinf, false, false) && !DecentralUnitAdminCanEditOrg(docId, existingParty.OrganizationType, uinf) && !existingParty.IsAccessGroup)
            {
                throw new AccessDeniedException(_("You are not allowed to delete units or external parties"));
            }

            if (!existingParty.IsOrganization)
                throw new ValidationException(_("This method is for organizations"));

            // The private external top node is never deleted or deactivated.
            if (existingParty.IsPrivateExternalTopPart)
                throw new ValidationException(_("Cannot delete top-node for private external parties"));

            // Deactivating an access group needs edit rights, deleting needs delete rights, and a
            // delete is refused while the group is still in use.
            if (existingParty.IsAccessGroup)
            {
                if(deactivateOnly)
                    SecurityGroupBusinessLogic.AssertCanEdit(uinf);
                else
                    SecurityGroupBusinessLogic.AssertCanDelete(uinf);

                if (!deactivateOnly && new GroupHandler().IsSecurityGroupInUse(docId))
                    throw new ValidationException(_("Accessgroup is in use and cannot be deleted"));
            }

            // Has sub orgs?

            bool has;
            bool hasActive;
            List<string> subPartyNames;
            bool maxSubPartiesExceeded;

            // maxSubParties only affects MaxSubPartiesExceeded; the lists and flags are filled the
            // same way regardless.
            HasSubParties(docId, null, out has, out hasActive, maxSubParties, out subPartyNames, out maxSubPartiesExceeded);
            result.SubPartyNames = subPartyNames;
            result.MaxSubPartiesExceeded = maxSubPartiesExceeded;

            // A hard delete needs all of the following: no sub-parties of any kind, not a node
            // party, not a replacement target, not deactivate-only, and not granting node access.
            // Otherwise it deactivates when the party is a team or has no active sub-parties, and
            // else it skips. For example, a unit with one current employee that is not a team
            // yields Skipped, with that employee in SubPartyNames.
            if (!has && !UsedAsNodeParty(docId) && !UsedAsReplacedBy(docId) && !deactivateOnly && !UsedAsSecurityGroup(docId))
            {
                //Do soft -Delete because for backup the organization should be inactive insted of deleted
                SoftDeletePartyNode(existingParty, uinf);

                // Every cleanup runs before OrganizationAPI.Delete, so dependent rows are gone
                // before the organization row itself. Extra emails are removed only for internal
                // units.
                if (!existingParty.IsExternal)
                    new ExtraEmailsService(uinf).DeleteUnitExtraEmails(docId);

                new PartyPictureService().DeletePartyPictures(docId);
                
                PartyRelationsService prs = new PartyRelationsService();
                // Relations are cleared in both directions: those starting at this party and those
                // pointing to it.
                prs.DeleteAllRelationsWithFromDocId(docId);
                prs.DeleteToDocIdFromAllRelationsWithToDocId(docId);
                // Only memberships that have already ended are removed here. Current ones would
                // have made has true and prevented this branch.
                DeleteDeactivatedMemberships(docId);

                if (HasAdminControlLicense)
                    new AdministratorControlService().DeleteAdministratorApprovalTempatesForUnit(docId);

                new OrganizationAPI().Delete(docId);

                PrivaVia.Utility.DomainEvents.Raise(new OrganizationDeletedDomainEvent(uinf, existingParty));
                result.ResultCode = DeleteOrDeactivateResultEnum.Deleted;
            }
            else if(existingParty.IsTeam || !hasActive)
            {
                // soft delete
                SoftDeletePartyNode(existingParty, uinf);

                // Both soft-delete paths throw NotSupportedException for authorities, so an
                // authority never reaches deactivation.
                int orgId = (int)existingParty.DocId;
                // Deactivates this organization together with every active descendant, not just
                // the single row.
                DeactivateOrganization(orgId);

                PrivaVia.Utility.DomainEvents.Raise(new OrganizationDeactivatedDomainEvent(uinf, existingParty));

                result.ResultCode = DeleteOrDeactivateResultEnum.Deactivated;
            }
            else
            {
                result.ResultCode = DeleteOrDeactivateResultEnum.Skipped;
            }
            
            // The branch between security group view and organization view follows the caller's
            // IsAccessGroup flag rather than the reloaded party's flag.
            result.UpdatedParty = p.IsAccessGroup ? EsdhPartyHandler.GetSecurityGroupAsEsdhParty(docId, uinf) : EsdhPartyHandler.GetOrganizationAsEsdhParty(docId, uinf);
            return result;
        }

        /// <summary>
        /// ChildOrganizations is called with self included and active rows only, so the
        /// organization and all active descendants get docActive 0 and docActiveTo set to the
        /// database server's time. Already inactive descendants keep their earlier end time.
        /// </summary>
        private void DeactivateOrganization(int organizationId)
        {
            var dbStream = new DBHandler();
            var now = dbStream.Now;
            var sql = @"UPDATE org
                        SET org.docActiveTo = GETDATE(), docActive=0
                       FROM dbo.ChildOrganizations(@orgId, 1, 1) child
                       JOIN Organization org
                         ON org.id = child.id
                      WHERE org.docActive = 1";

            var command = dbStream.BuildCommand(sql);
            command.Parameters.AddWithValue("@orgId", organizationId);
            command.Parameters.AddWithValue("@date", now);
            dbStream.ExecuteNonQuery(command);
        }

        /// <summary>
        /// Authorities are refused outright. For others, the folder tree is soft-deleted only when
        /// organizationFolderNode holds a long; DBNull fails the is-check, so organizations without
        /// a folder skip this step.
        /// </summary>
        private void SoftDeletePartyNode(EsdhParty p, EsdhUserInfo uinf)
        {
            if (!p.IsAuthority)
            {
                var dr = new OrganizationAPI().Get(p.DocId.Value);
                if (dr["organizationFolderNode"] is long)
                {
                    long organizationsFolderNode1 = (long)dr["organizationFolderNode"];
                    TreeHandler.SoftDeleteTree(organizationsFolderNode1, false, uinf, null);
                }
            }
            else { throw new NotSupportedException("An authority cannot be deleted"); }
        }

        /// <summary>
        /// Reactivation requires an active parent. It reactivates the organization and every
        /// descendant, optionally clears docReplacedByDocId, and restores the folder tree, in that
        /// order. Access groups skip the edit-rights check. The DocId cast in that check runs
        /// before the null check below.
        /// </summary>
        public UndeleteOrReactivateOrganizationDTO UnDeleteOrReactivate(EsdhParty p, bool clearReplacedBy, EsdhUserInfo uinf)
        {
            if (!p.IsAccessGroup && !EsdhPartyHandler.CanUserEditParty((int)p.DocId, uinf, false, false))
                throw new AccessDeniedException(_("You are not allowed to reactivate units or external parties"));

            if (p.DocId == null)
                throw new ArgumentException("Party must have a docId");

            if(!p.IsOrganization)
                throw new ArgumentException("This method is for organizations");

            if (p.IsPrivateExternalTopPart)
                throw new ArgumentException("Cannot reactivte top-node for private external parties");

            int docId = (int)p.DocId;
            int? parentDocId = GetParentOrgId(docId);

            // A root organization has no parent and skips the active-parent rule.
            if (parentDocId != null)
            {
                var parentOrg = new OrganizationAPI().Get((int)parentDocId);
                if (((int)parentOrg["docActive"]) == 0)
                    throw new ValidationException(_("Cannot activate a party below a deactivated party node"));
            }

            // Rows are reactivated before the folders are restored, so the undelete below works on
            // an organization that is already active.
            ReactivateOrganization(docId, clearReplacedBy);

            // reactivate node
            long organizationFolderNodeId = GetOrganizationFolderNodeId(docId);
            // GetOrganizationFolderNodeId returns -1 for a missing folder, so organizations
            // without one skip the tree restore.
            if (organizationFolderNodeId > 0)
                UnDeleteOrganizationFolder(uinf, organizationFolderNodeId);

            PrivaVia.Utility.DomainEvents.Raise(new OrganizationReactivatedDomainEvent(uinf, p));

            // Reloaded after all writes so the returned party reflects the new active state.
            var party = p.IsAccessGroup ? EsdhPartyHandler.GetSecurityGroupAsEsdhParty(docId, uinf) : EsdhPartyHandler.GetOrganizationAsEsdhParty(docId, uinf);

            return new UndeleteOrReactivateOrganizationDTO() { Success = true, UpdatedOrganization = party };
        }

        /// <summary>
        /// ChildOrganizations is called with self included and active-only off, so every descendant
        /// is reactivated, including those that had been deactivated before this organization was.
        /// The SQL is built only from fixed text; clearReplacedBy just adds one SET clause.
        /// </summary>
        private void ReactivateOrganization(int orgId, bool clearReplacedBy)
        {
            var sql = @"UPDATE org
                        SET " + (clearReplacedBy ? " org.docReplacedByDocId = null," : "") + @"org.docActiveFrom = null, docActive=1, docActiveTo='9999-12-31'
                       FROM dbo.ChildOrganizations(@orgId, 1, 0) child
                       JOIN Organization org
                         ON org.id = child.id
                      ";

            var dbStream = new DBHandler();

            var command = dbStream.BuildCommand(sql);
            command.Parameters.AddWithValue("@orgId", orgId);
            command.Parameters.AddWithValue("@date", DBNull.Value);
            dbStream.ExecuteNonQuery(command);
        }

        /// <summary>
        /// Restores the organization folder under its current parent node first, then the Employees
        /// and Roles subfolders under it, and finally rebuilds access lookups from the restored
        /// folder. The subfolders are restored under impersonation of uinf.
        /// </summary>
        private void UnDeleteOrganizationFolder(EsdhUserInfo uinf, long organizationFolderNodeId)
        {
            long parentNodeId = NodeHandler.ReadNodeParentId(organizationFolderNodeId);

            UnDeleteFolder(uinf, organizationFolderNodeId, parentNodeId);

            CurrentUser.Session.Impersonate(uinf, _ =>
            {
                long employeeFolderId = NodeHandler.GetFolderNodeIdOfType(organizationFolderNodeId, NodeTypes.EmployeesFolder);
                UnDeleteFolder(uinf, employeeFolderId, organizationFolderNodeId);

                long roleFolderId = NodeHandler.GetFolderNodeIdOfType(organizationFolderNodeId, NodeTypes.RolesFolder);
                UnDeleteFolder(uinf, roleFolderId, organizationFolderNodeId);
            });

            AccessHandler.SetNodeAccessLookup(organizationFolderNodeId);
        }

        /// <summary>
        /// A SimpleNode is built with the stored name and type and marked Deleted, so the recursive
        /// undelete treats it as a deleted subtree root.
        /// </summary>
        private void UnDeleteFolder(EsdhUserInfo uinf, long nodeId, long parentNodeId)
        {
            SimpleNode node = new SimpleNode() { NodeId = nodeId, NodeName = NodeHandler.ReadNodeName(nodeId), NodeType = NodeHandler.ReadNodeType(nodeId), Deleted = true };

            TreeHandler.UnDeleteTreeRecursive(node, parentNodeId, false, uinf);
        }

        /// <summary>
        /// Inserts a root organization of the private external type titled "Private" with no
        /// parent, then gives the current user a membership in it. The new membership is appended
        /// to all existing ones and the whole list is saved. The result is re-read through
        /// GetPrivateExternalOrganization rather than built from the insert.
        /// </summary>
        public EsdhParty CreatePrivateExternalOrganization(EsdhUserInfo uinf)
        {
            MembershipEsdhApi membershipEsdhApi = new MembershipEsdhApi(uinf);
            Hashtable org = new Hashtable(2);
            org.Add("organizationType", OrganizationTypeHandler.GetExternalPrivatePartyTypeName());
            org.Add("docTitle", "Private");

            OrganizationAPI orgApi = new OrganizationAPI();
            int privateExternalOrgId = orgApi.Insert(org);

            TrustCodeObject trust = new MembershipEsdhApi(uinf).GetTrustCodeByTrustCode((int)TrustCodes.IsUsedForPrivateExternalPartiesDoesntShareWithOthers);

            //Give user membership instead on ownership
            int userId = UserHandler.GetUserId(uinf);
            // Existing memberships are loaded first so the save below keeps them alongside the new
            // one.
            var memberships = membershipEsdhApi.GetMemberships(userId);
            memberships.Add(membershipEsdhApi.MakeMembershipObject(userId, privateExternalOrgId, trust));
            membershipEsdhApi.SaveMemberships(UserHandler.GetUserId(uinf), memberships, true, true);

            return EsdhPartyHandler.GetPrivateExternalOrganization(uinf);
        }

        /// <summary>
        /// ExecuteScalar yields null when no row matches, and the as int? cast turns both null and
        /// DBNull into null. With several matches, TOP 1 without ORDER BY returns any one of them.
        /// </summary>
        public int? GetDocIdBySyncKey(string syncKey)
        {
            var dbStream = new DBHandler();

            return dbStream.ExecuteScalar(@"
select top 1 organizationId
from OrganizationDetails
where synchronizationKey = @param1", syncKey) as int?;
        }

        /// <summary>
        /// Same null handling as GetDocIdBySyncKey, keyed on the organization's folder node.
        /// </summary>
        public int? GetDocIdByFolderNodeId(long folderNodeId)
        {
            var dbStream = new DBHandler();

            return dbStream.ExecuteScalar(@"
select top 1 organizationId 
from OrganizationDetails
where organizationFolderNode = @param1",
                folderNodeId) as int?;
        }

        /// <summary>
        /// Immutable id/title pair returned by GetAuthorities.
        /// </summary>
        public class AuthorityInfo
        {
            public int Id { get; }
            public string Title { get; }
            public AuthorityInfo(int id, string title)
            {
                Id = id;
                Title = title;
            }
        }

        /// <summary>
        /// Immutable id/name pair returned by GetUsersInOrganization and reduced to ids by
        /// GetUserIdsInOrganization.
        /// </summary>
        public class UserNameAndId
        {
            public int Id { get; }
            public string Name { get; }
            public UserNameAndId(int id, string name)
            {
                Id = id;
                Name = name;
            }
        }

        /// <summary>
        /// Get top organization docId that has type name of external parties
        /// </summary>
        private static int GetExternalTopOrganizationId()
        {
            // Selects root organizations whose type is external and not private. Exactly one must
            // exist; zero or several both throw the same "no external top" message. The lazy field
            // and the public GetIdForExternalTopOrganization both call this, and the public
            // wrapper queries again on every call.
            const string sql = @"select organizationId
                       from Organization 
                      where organizationParentOrgId is null
                        and exists (select 1 from OrganizationType orgType 
                                     where orgType.isExternal = 1 
                                       and orgtype.isPrivate = 0 
                                       and orgtype.[name] = organization.organizationType)";


            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(sql);
            DataSet ds = dbHandler.SqlQuery(cmd);
            if (ds.Tables[0].Rows.Count != 1)
                throw new Exception("Found no external top organization");

            return (int)ds.Tables[0].Rows[0]["organizationId"];
        }

        /// <summary>
        /// Finds the top organization of the external parties
        /// </summary>
        /// <returns>The organizationId for the top organization</returns>
        public int GetIdForExternalTopOrganization()
            => GetExternalTopOrganizationId();

        /// <summary>
        /// Finds the top organization for an organization
        /// </summary>
        /// <param name="organizationId">The organizationId of the child organization</param>
        /// <returns>The organizationId for the top organization</returns>
        public int GetIdForTopOrganization(int organizationId)
        {
            // Joins through the child's organizationTopOrgId. An unknown id gives zero rows and
            // throws rather than returning a default.
            string sql = @"SELECT topOrg.organizationId
                     FROM Organization topOrg
                       JOIN    Organization org
                         ON    org.organizationTopOrgId = topOrg.organizationId
                     WHERE org.organizationId = @organizationId";

            DBHandler dbStream = new DBHandler();
            SqlCommand cmd = dbStream.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@organizationId", organizationId);
            DataSet ds = dbStream.SqlQuery(cmd);
            if (ds.Tables[0].Rows.Count != 1)

                throw new Exception("Found no top organization for the organization " + organizationId.ToString());
            return (int)ds.Tables[0].Rows[0]["organizationId"];
        }

        /// <summary>
        /// Get top organization tree id, used for getting authority without specifying authority
        /// </summary>
        /// <returns>OrganizationId of top organization</returns>
        public int GetIdForTopOrganization()
        {

            // Expects exactly one organization whose type is flagged as the top type, with
            // separate exceptions for none and for more than one.
            DBHandler dbStream = new DBHandler();

            string sql = @"
        SELECT OrganizationId
          FROM Organization org
          JOIN OrganizationType orgType on org.OrganizationType = orgType.Name
         WHERE IsTopOrganizationType = 1";

            DataSet ds = dbStream.SqlQuery(dbStream.BuildCommand(sql));
            if (ds.Tables[0].Rows.Count == 0)
                throw new ApplicationException("No top organization found in database");
            if (ds.Tables[0].Rows.Count > 1)
                throw new ApplicationException("More than one top organizations found in database");
            return (int)ds.Tables[0].Rows[0]["OrganizationId"];


        }

        /// <summary>
        /// Gets the title of the organization with the given organization id.
        /// </summary>
        /// <param name="organizationId">The Id of organization to get name from</param>
        public string GetOrganizationTitle(int? organizationId)
        {
            // Returns an empty string for a null id, a missing row or a null title, so callers
            // never get null.
            if (organizationId == null)
                return "";

            string sql = "select docTitle from Organization where organizationId=@OrganizationId";

            DBHandler dbStream = new DBHandler();
            SqlCommand cmd = dbStream.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@OrganizationId", organizationId);
            DataSet ds = dbStream.SqlQuery(cmd);
            if (ds.Tables[0].Rows.Count == 0)
            {
                return "";
            }

            return (ds.Tables[0].Rows[0][0] == DBNull.Value) ? "" : (string)ds.Tables[0].Rows[0][0];
        }

        /// <summary>
        /// When nothing is found, FirstOrDefault yields the default tuple, so the result is null
        /// rather than an exception.
        /// </summary>
        public string GetAuthorityTitle(int authorityId) => GetAuthorityTitles(authorityId.AsSingleton()).FirstOrDefault().Item2;

        /// <summary>
        /// An iterator: the query runs only when the sequence is first enumerated, and again on
        /// each new enumeration.
        /// </summary>
        public IEnumerable<(int AuthorityId, string Title)> GetAuthorityTitles(IEnumerable<int> authorityIds)
        {
            DataTable authorities = new OrganizationAPI().Get(authorityIds);
            if (authorities.Rows.Count == 0)
                yield break;

            foreach (DataRow authority in authorities.Rows)
                yield return (authority.GetInt("id"), authority.GetString("docTitle"));
        }

        /// <summary>
        /// Gets the folder node of the authority that the organization belongs to
        /// </summary>
        /// <param name="organizationId">Organization Id for find the organization top organization folder node</param>
        /// <returns>Organization folder node id</returns>
        public long GetRegistrationOrganizationFolderNodeId(int organizationId)
        {
            // Resolves the authority with the same database function used elsewhere and returns
            // that authority's folder node. Zero or several matches throw, and the cast requires a
            // non-null folder node.
            string sql = @"SELECT topOrg.organizationFolderNode
                    FROM Organization topOrg
                    WHERE dbo.GetOrganizationPartyAuthorityId(@organizationId) = topOrg.id";

            DBHandler dbStream = new DBHandler();
            SqlCommand cmd = dbStream.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@organizationId", organizationId);
            DataSet ds = dbStream.SqlQuery(cmd);
            if (ds.Tables[0].Rows.Count != 1)
                throw new Exception(string.Format("Found {0} Authorities in the organization tree for {1}", (ds.Tables[0].Rows.Count == 0) ? "no" : "more than one", organizationId.ToString()));

            return (long)ds.Tables[0].Rows[0]["organizationFolderNode"];
        }

        /// <summary>
        /// Contains one entry per matching membership row, so a user with several current job
        /// memberships appears more than once.
        /// </summary>
        public List<int> GetUserIdsInOrganization(int organizationId) =>
            GetUsersInOrganization(organizationId).Select(u => u.Id).ToList();


        /// <summary>
        /// Returns null when no organization has that search id; with several, the first returned
        /// row wins.
        /// </summary>
        public int? GetOrganizationIdFromSearchId(int searchId)
        {
            const string cmdText = @"
SELECT organizationId 
FROM [Organization] 
WHERE docSearchId = @searchId";

            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(cmdText);
            cmd.Parameters.AddWithValue("@searchId", searchId);
            DataTable table = dbHandler.SqlQuery(cmd).Tables[0];

            if (table.Rows.Count == 0)
                return null;

            return (int)table.Rows[0]["organizationId"];
        }
        /// <summary>
        /// The inverse lookup of GetOrganizationIdFromSearchId, with the same null-on-missing rule.
        /// </summary>
        public int? GetSearchIdFromOrganizationId(int organizationId)
        {
            const string cmdText = @"
SELECT docSearchId 
FROM [Organization] 
WHERE organizationId = @organizationId";

            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(cmdText);
            cmd.Parameters.AddWithValue("@organizationId", organizationId);
            DataTable table = dbHandler.SqlQuery(cmd).Tables[0];

            if (table.Rows.Count == 0)
                return null;

            return (int)table.Rows[0]["docSearchId"];
        }

        /// <summary>
        /// Matches the title case-insensitively through LOWER, restricted to active operational
        /// units that are not authorities. With several matches, the first returned row wins.
        /// </summary>
        public int? GetUnitDocSearchIdFromDocTitle(string docTitle)
        {
            const string cmdText = @"
SELECT docSearchId 
  FROM [Organization]
  JOIN OrganizationType ON OrganizationType.name = Organization.organizationType
WHERE LOWER(docTitle) = LOWER(@docTitle) 
  AND docactive = 1
  AND isOperational = 1
  AND isAuthority = 0";

            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(cmdText);
            cmd.Parameters.AddWithValue("@docTitle", docTitle);
            DataTable table = dbHandler.SqlQuery(cmd).Tables[0];

            if (table.Rows.Count == 0)
                return null;

            return (int)table.Rows[0]["docSearchId"];
        }

        public Dictionary<int, DocDates> GetDates(List<int> organizationIds)
        {
            // Null or empty input returns null rather than an empty dictionary, so callers must
            // check for it.
            if (organizationIds == null || organizationIds.Count == 0)
                return null;

            Dictionary<int, DocDates> docDates = new Dictionary<int, DocDates>();

            // The ids are formatted as integers into the IN list. For example, [4, 7] becomes
            // "(4,7)". Ids with no row are simply absent from the result.
            string inClause = "(" + string.Join(",", organizationIds) + ")";

            string cmdText = @"
SELECT organizationId, docCreatedDate, docEditedDate 
FROM [Organization] 
WHERE organizationId in " + inClause;

            DBHandler dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(cmdText);
            DataTable table = dbHandler.SqlQuery(cmd).Tables[0];

            foreach (DataRow row in table.Rows)
            {
                var organizationId = (int)row["organizationId"];
                var docCreatedDate = row.GetWithDefault<DateTime?>("docCreatedDate");
                var docEditedDate = row.GetWithDefault<DateTime?>("docEditedDate");

                docDates.Add(organizationId, new DocDates { CreatedDate = docCreatedDate, EditedDate = docEditedDate });
            }

            return docDates;
        }

        /// <summary>
        /// Writes the doc row directly, using the application server's clock instead of GETDATE(),
        /// and touches only this one doc, not its descendants.
        /// </summary>
        private void DeactivateExternalParty(int docId)
        {
            DBHandler dbStream = new DBHandler();
            string sql = "update doc set docactive = 0, docactiveto = @param1 where id = @param2";
            dbStream.ExecuteNonQuery(sql, DateTime.Now, docId);
        }

        /// <summary>
        /// Sets the replacedBy property on the given external party (docIdFromPartyToBeReplaced) and deactivates it. The new external party are set with docIdFromPartyToReplaceWith parameter.
        /// </summary>
        /// <param name="args">The external party that should be deactivated and the external party that should be replacing it</param>
        /// <param name="uinf">The user info with the user requesting the replacement</param>
        public void ExternalPartyReplacedBy(ExternalPartyReplacedByArgs args, EsdhUserInfo uinf)
        {
            // Requires the CanReplaceExternalParties privilege. A missing replacement throws
            // ApplicationException before anything is written.
            Condition.Requires(args).IsNotNull();

            if (!uinf.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.CanReplaceExternalParties))
                throw new MissingPrivilegeException(RolePrivilege.PrivilegeTypeType.CanReplaceExternalParties);

            EsdhParty party = EsdhPartyHandler.GetPartyFromPartyRegistry(args.DocIdFromPartyToBeReplaced, uinf);
            EsdhParty replacingParty = EsdhPartyHandler.GetPartyFromPartyRegistry(args.DocIdFromPartyToReplaceWith, uinf);

            if (replacingParty == null)
            {
                string message = string.Format("Unable to find party with docId={0}", args.DocIdFromPartyToReplaceWith);

                throw new ApplicationException(message);
            }

            // The link is saved through the full Update path, with its permission and validation
            // checks, before the replaced party is deactivated.
            party.DocReplacedByDocId = replacingParty.DocId;
            Update(party, uinf);

            DeactivateExternalParty((int)party.DocId);
        }

        /// <summary>
        /// Finds the docSearchId of the an organization and any of its parents.
        /// </summary>
        /// <param name="docId">The docId of the organization to get parents docSearchIds from.</param>
        /// <returns>List of Id for the given Organization and their parent organizations</returns>
        public List<int> GetDocSearchIdOfGivenOrganizationAndItsParents(int docId)
        {
            // Rows whose DocSearchId is null are skipped, so the list can be shorter than the
            // path. The order is whatever the database function returns.
            DBHandler dbStream = new DBHandler();

            SqlCommand cmd = dbStream.BuildCommand("SELECT * FROM [dbo].DocSearchIdOfGivenOrganizationAndItsParents(@docId)");
            cmd.Parameters.AddWithValue("@docId", docId);

            DataSet ds = dbStream.SqlQuery(cmd);
            DataTable dt = ds.Tables[0];

            List<int> list = new List<int>();
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["DocSearchId"] != System.DBNull.Value)
                    list.Add((int)dr["DocSearchId"]);
            }

            return list;
        }

        /// <summary>
        /// Iterator: the query runs on first enumeration. includeSelf and activeOnly map to the
        /// second and third function arguments.
        /// </summary>
        public IEnumerable<int> GetChildOrganizations(int parentDocId, bool includeSelf, bool activeOnly)
        {
            var ds = new DBHandler().SqlQuery(
                "SELECT [id] FROM [dbo].[ChildOrganizations](@param1, @param2, @param3)",
                parentDocId,
                includeSelf,
                activeOnly);

            foreach (DataRow row in ds.Tables[0].Rows)
                yield return row.Get<int>("id");
        }

        /// <summary>
        /// Same deferred pattern as GetChildOrganizations, using the operational-only variant of
        /// the function.
        /// </summary>
        public IEnumerable<int> GetOperationalChildOrganizations(int parentDocId, bool includeSelf, bool activeOnly)
        {
            var ds = new DBHandler().SqlQuery(
                "SELECT [id] FROM [dbo].[OperationalChildOrganizations](@param1, @param2, @param3)",
                parentDocId,
                includeSelf,
                activeOnly);

            foreach (DataRow row in ds.Tables[0].Rows)
                yield return row.Get<int>("id");
        }

        /// <summary>
        /// Gets the accessGroupId from a given organizationDetails
        /// Only accessGroups can be used, else an InvalidOperationException is raised
        /// </summary>
        /// <param name="docSearchId">the docSearchId for the accessGroup that is wanted</param>
        /// <returns>the accessGroupId for the given organizationDetails</returns>
        public int GetAccessGroupIdFromDocSearchId(int docSearchId)
        {
            // Only organizations whose type is an access group qualify. Zero rows throw
            // MissingResourceException and several throw InvalidOperationException. Field<int>
            // throws if accessGroupId is null.
            var query = @"
SELECT accessGroupId
  FROM [Organization]
  JOIN [OrganizationType] ON [Organization].[organizationType] = [OrganizationType].[name]
 WHERE [OrganizationType].[isAccessGroup] = 1
   AND [Organization].[docSearchId] = @param1";

            var orgTable = new DBHandler().SqlQuery(query, docSearchId).Tables[0];
            var rowCount = orgTable.Rows.Count;

            if (rowCount == 0)
                throw new MissingResourceException($"Could not find access group with docSearchId: {docSearchId}");

            if (rowCount > 1)
                throw new InvalidOperationException($"Unexpectedly found multiple access groups with docSearchId: {docSearchId}");

            return orgTable.Rows[0].Field<int>(0);
        }

        /// <summary>
        /// Gets the accessGroupId from a given organizationDetails
        /// Only accessGroups can be used, else an InvalidOperationException is raised
        /// </summary>
        /// <param name="docId">the docId for the accessGroup that is wanted</param>
        /// <returns>the accessGroupId for the given organizationDetails</returns>
        public int GetAccessGroupIdFromDocId(int docId)
        {
            // Same rules as the docSearchId variant, but it reads OrganizationDetails and filters
            // by organizationId.
            DBHandler handler = new DBHandler();
            var query = @"
SELECT accessGroupId
  FROM [OrganizationDetails]
  JOIN [OrganizationType] ON [OrganizationDetails].[organizationType] = [OrganizationType].[name]
 WHERE [OrganizationType].[isAccessGroup] = 1
   AND [OrganizationDetails].[organizationId] = @param1";

            var orgTable = handler.SqlQuery(query, docId).Tables[0];
            var rowCount = orgTable.Rows.Count;

            if (rowCount == 0)
                throw new MissingResourceException($"Could not find access group with docId: {docId}");

            if (rowCount > 1)
                throw new InvalidOperationException($"Unexpectedly found multiple access groups with docId: {docId}");

            return orgTable.Rows[0].Field<int>(0);
        }

        /// <summary>
        /// Loads the child so the overload below can check its type and state. A missing child
        /// throws a plain Exception.
        /// </summary>
        public void MoveOrganization(int childDocId, int newParentDocId, EsdhUserInfo uinf)
        {
            EsdhParty child = EsdhPartyHandler.GetPartyFromPartyRegistry(childDocId, null, uinf, false, false, false, false);
            if (child == null)
                throw new Exception("Unable to find party with docid=" + childDocId.ToString());

            MoveOrganization(childDocId, child, newParentDocId, uinf);
        }

        public void MoveOrganization(int childDocId, EsdhParty child, int newParentDocId, EsdhUserInfo uinf)
        {
            // Allowed when the user can edit both the child and the new parent, or when the
            // child's type is decentral and the user is a unit administrator above both. For
            // example, edit rights on the child alone are refused.
            if ((!EsdhPartyHandler.CanUserEditParty(childDocId, uinf) || !EsdhPartyHandler.CanUserEditParty(newParentDocId, uinf)) && (!DecentralUnitAdminCanEditOrg(childDocId, child.OrganizationType, uinf) || !DecentralUnitAdminCanEditOrg(newParentDocId, child.OrganizationType, uinf)))
            {
                throw new AccessDeniedException(_("You are not allowed to move units or external parties"));
            }

            // Top organizations, authorities and the private external top node are never moved.
            if (child.IsTopOrganizationType || child.IsAuthority || child.IsPrivateExternalTopPart)
                throw new ValidationException(_("An organization of this type cannot be moved."));

            if (child.IsAccessGroup)
                throw new AccessDeniedException("You are not allowed to move a security group"); // uses organization api to bypass party privilege check

            // An active party may not move under an inactive one; an inactive party may move
            // anywhere the other rules allow.
            EsdhParty destination = EsdhPartyHandler.GetPartyFromPartyRegistry(newParentDocId, null, uinf, false, false, false, false);
            if (destination != null && !destination.PartyActive && child.PartyActive)
                throw new ValidationException(_("Cannot move an active party to a deactivated party node."));

            if (child.IsExternal)
            {
                // The private external organization is not found by the registry lookup, so it is
                // fetched separately and must match the requested id.
                if (destination == null)
                {
                    destination = EsdhPartyHandler.GetPrivateExternalOrganization(uinf);

                    if (destination == null || destination.DocId != newParentDocId)
                        throw new Exception("Unable to find destination - docId" + newParentDocId.ToString());
                }

                if (!destination.IsExternal)
                    throw new ValidationException(_("An external party cannot be moved to a internal authority."));
                // Moving between the global external tree and a private external tree needs either
                // the private-parties privilege or the private trust code.
                if (GetIdForTopOrganization(newParentDocId) != GetIdForTopOrganization(childDocId))
                {
                    if (!uinf.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.CanCreatePrivateExternalParties) &&
                        !uinf.HasTrustCode(Product.F2.Common.Members.TrustCodes.IsUsedForPrivateExternalPartiesDoesntShareWithOthers))
                        throw new ValidationException(_("An external party cannot be moved between global external parties and your private external parties."));
                }
            }
            else
            {
                // Internal organizations must stay within their authority. .Value throws if either
                // id has no authority.
                var sourceAuthority = GetParentAuthorityOrgId(childDocId).Value;
                var destinationAUthority = GetParentAuthorityOrgId(newParentDocId).Value;

                if (sourceAuthority != destinationAUthority)
                    throw new ValidationException(_("An organization cannot be moved to another authority."));
            }

            OrganizationAPI orgApi = new OrganizationAPI();
            // Rows are read before the move because the folder node ids below come from them.
            DataRow destOrg = orgApi.GetRow("organizationId = @param1", newParentDocId);
            DataRow orgToMove = orgApi.GetRow("organizationId = @param1", child.DocId.Value);

            try
            {
                // A CriticalException from the move is reported as an attempt to place an
                // organization below itself.
                orgApi.MoveOrganization((int)orgToMove["organizationId"], (int)destOrg["organizationId"]);
            }
            catch (CriticalException)
            {
                throw new ValidationException(_("An organization cannot be placed below itself."));
            }


            // Only internal organizations with a folder move their node, under the destination's
            // folder node, which must be non-null for the cast.
            if (!child.IsExternal && orgToMove["organizationFolderNode"] != DBNull.Value)
            {
                long node = (long)orgToMove["organizationFolderNode"];
                long destinationParentFolder = (long)destOrg["organizationFolderNode"];
                NodeHandler.MoveNode(node, destinationParentFolder, null, uinf);
            }
        }

        /// <summary>
        /// A null or DBNull scalar becomes null; only an int result is returned as a value.
        /// </summary>
        public int? GetParentAuthorityOrgId(int organizationId)
        {
            string sql = @"SELECT dbo.GetOrganizationPartyAuthorityId(@orgDocId)";

            DBHandler dbStream = new DBHandler();
            SqlCommand cmd = dbStream.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@orgDocId", organizationId);

            object authorityId = dbStream.ExecuteScalar(cmd);
            return (authorityId is int) ? (int?)authorityId : null;
        }

        /// <summary>
        /// Counts only active authorities, which is the number
        /// AssertNumberOfAuthoritiesLicenseCheck compares against the license.
        /// </summary>
        public int GetNumberOfAuthorities()
        {
            string sql = @"Select COUNT(*) 
                      from Organization
                      join OrganizationType on organizationType = OrganizationType.name 
                    where isAuthority = 1 AND docActive = 1";

            DBHandler dbStream = new DBHandler();
            SqlCommand cmd = dbStream.BuildCommand(sql);

            return (int)dbStream.ExecuteScalar(cmd);
        }

        /// <summary>
        /// Returns null both for a root organization and for an unknown id.
        /// </summary>
        public int? GetParentOrgId(int organizationId)
        {
            const string sql = @"
SELECT parent.organizationId
FROM [Organization] AS child
JOIN [Organization] AS parent ON parent.organizationId = child.organizationParentOrgId
WHERE child.organizationId = @organizationId";

            var dbStream = new DBHandler();
            SqlCommand cmd = dbStream.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@organizationId", organizationId);

            object parentId = dbStream.ExecuteScalar(cmd);
            return (parentId is int) ? (int?)parentId : null;
        }

        /// <summary>
        /// Throws when the organization row is missing and returns -1 when it has no folder node;
        /// UnDeleteOrReactivate relies on the -1.
        /// </summary>
        public long GetOrganizationFolderNodeId(int organizationId)
        {
            const string sql = @"SELECT organizationFolderNode 
                     FROM organization
                       WHERE
                         organizationId = @organizationId";

            DBHandler dbStream = new DBHandler();
            SqlCommand cmd = dbStream.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@organizationId", organizationId);
            DataSet ds = dbStream.SqlQuery(cmd);

            if (ds.Tables[0].Rows.Count == 0)
            {
                throw new ApplicationException(string.Format("Could not find organizationDetails for: {0}", organizationId));
            }

            long val = (ds.Tables[0].Rows[0][0] == DBNull.Value) ? -1 : (long)ds.Tables[0].Rows[0][0];

            return val;
        }

        /// <summary>
        /// Used when rebuilding distributionlists, when the orgUnitContainsParticipant gets to MAXRECURTION
        /// It should then create an entry in the searchtree using this function
        /// </summary>
        public List<int> GetPathToOrganizationIds(int organizationId)
        {
            // Returns the ids in the order the PathToOrganization function yields them.
            List<int> list = new List<int>();

            const string sql = "Select id from PathToOrganization(@organizationId)";

            DBHandler dbStream = new DBHandler();
            SqlCommand cmd = dbStream.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@organizationId", organizationId);
            DataSet ds = dbStream.SqlQuery(cmd);

            foreach (DataRow dr in ds.Tables[0].Rows)
                list.Add((int)dr["id"]);

            return list;
        }

        /// <summary>
        /// Filters on the authority type name rather than the isAuthority flag. Only active
        /// authorities whose docActiveTo has not passed are returned, sorted by title.
        /// </summary>
        public List<AuthorityInfo> GetAuthorities()
        {
            const string sql = @"
        SELECT organizationId, docTitle
          FROM Organization org
         WHERE org.organizationType = @type
           AND org.docActive = 1
           AND org.docActiveTo >= GETDATE()
         ORDER BY org.docTitle";

            DBHandler dbStream = new DBHandler();

            return dbStream.Command(sql)
                    .Parameter("@type", OrganizationTypeHandler.GetAuthorityTypeName())
                    .Query(r => new AuthorityInfo((int)r["organizationId"], (string)r["docTitle"]))
                    .ToList();
        }

        public AuthorityDTO GetAuthorityForNode(long nodeId)
        {
            // Walks the node path and keeps nodes of type 15 that are an organization's folder and
            // whose organization type is an authority. No match throws; otherwise the first row
            // returned is used.
            string sql = @"select organization.doctitle, organizationId, Node.id from [dbo].[PathToElement](@nodeId) p
                      join Node on p.nodeId=node.id and nodetype=15
                      join organization on organizationFolderNode= node.id
                      join OrganizationType on organizationtype.name=Organization.organizationType and isAuthority=1
                    ";

            DBHandler dbStream = new DBHandler();
            SqlCommand cmd = dbStream.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@nodeId", nodeId);
            DataSet ds = dbStream.SqlQuery(cmd);
            if (ds.Tables[0].Rows.Count == 0)
            {
                throw new ApplicationException(string.Format("Could not find authority for node {0}", nodeId));
            }

            DataRow r = ds.Tables[0].Rows[0];
            AuthorityDTO auth = this.AuthorityDTOFromDataRow(r);

            return auth;
        }

        /// <summary>
        /// The casts require non-null organizationId, id and doctitle columns.
        /// </summary>
        private AuthorityDTO AuthorityDTOFromDataRow(DataRow r)
        {
            var auth = new AuthorityDTO()
            {
                AuthorityOrganizationId = (int)r["organizationId"],
                AuthorityNodeId = (long)r["id"],
                AuthorityName = (string)r["doctitle"]
            };
            return auth;
        }

        public List<UserNameAndId> GetUsersInOrganization(int organizationId)
        {
            // Returns memberships that have not ended, with no start-date check, so memberships
            // that begin in the future are included. Only job-category trust codes count, and
            // results are ordered by user id.
            const string sql = @"
        SELECT userId, usr.docTitle
          FROM Organization org
          JOIN Membership mbr ON mbr.orgId = org.organizationId
          JOIN TrustCode tc ON tc.trustCode = mbr.trustCode
          JOIN [User] usr ON usr.StaffId = mbr.StaffId
         WHERE org.organizationId = @organizationId
           AND mbr.endDate > GETDATE()
           AND tc.trustCategory = @category
         ORDER BY userId";

            DBHandler dbStream = new DBHandler();

            return dbStream.Command(sql)
                    .Parameter("@organizationId", organizationId)
                    .Parameter("@category", "job")
                    .Query(u => new UserNameAndId((int)u["userId"], (string)u["docTitle"]))
                    .ToList();
        }

        /// <summary>
        /// Exact equality against organization emails, user emails and extra emails. ExecuteScalar
        /// yields 1 on any hit and null otherwise, and the cast maps that to a bool.
        /// </summary>
        private static bool EmailInUseOnBaseLevel(string email)
        {
            DBHandler dbStream = new DBHandler();

            string sql = @"
  SELECT TOP 1 1 FROM OrganizationDetails WHERE OrganizationEmail = @email
  UNION
  SELECT TOP 1 1 FROM UserDetails WHERE UserEmail = @email
  UNION
  SELECT TOP 1 1 FROM ExtraEmail WHERE Email = @email";

            var cmd = dbStream.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@email", email);

            return ((int?)dbStream.ExecuteScalar(cmd)) != null;
        }
    }
}
