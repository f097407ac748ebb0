/*
 * Builds the SQL filter fragments for a party search over users, their memberships and
 * organizations, all from one set of search arguments. GenerateWhereClauses runs a fixed series of
 * builder methods. Each builder appends " and ..." conditions to StringBuilders that start as
 * "1=1", adds named values to a shared parameter dictionary, and sets flags for any table
 * variables its conditions read. Once every builder has run, BuildPreSelectStatements turns the
 * flags into DECLARE/insert batches, and everything is returned together as a WhereClauseParts.
 * Most text inputs go through ResolveSearchString before they reach a full-text predicate, and an
 * input that cannot be resolved simply adds no filter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PrivaVia.CPR;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Castle;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Builder fields are only ever appended to and never cleared. One instance therefore serves a
    /// single generation, which is why the static GenerateWhereClauses creates a fresh instance for
    /// every call.
    /// </summary>
    public class EsdhPartyWhereClauseGenerator
    {
        /// <summary>
        /// Built as a new instance from the caller's arguments. The autocompleter builder assigns
        /// Name on this object, and that assignment goes to this instance rather than the caller's
        /// reference.
        /// </summary>
        private EsdhPartySearchArguments searchArgs;
        /// <summary>
        /// Only consulted when ActiveFilter is All. In that case false keeps the current-membership
        /// date window, and true drops it.
        /// </summary>
        private bool includeDeactivatedMemberships = false;
        /// <summary>
        /// May be null, in which case BuildWhereClauseForSearchTemplates adds nothing.
        /// </summary>
        private SearchTemplates.SearchTemplatesParsing.SearchTemplateDefinition stDef;

        /// <summary>
        /// Keys are SQL parameter names and values are bound by the caller. A later write to the
        /// same key replaces the earlier one, and search-template parameters are merged in last.
        /// </summary>
        private Dictionary<string, object> parameters = new Dictionary<string, object>();
        /// <summary>
        /// Extra statements produced by the XML id-list helper for multi-id party searches. They
        /// are appended after every flagged table-variable declaration.
        /// </summary>
        private string preSelectStatements = string.Empty;
        /// <summary>
        /// Starting each clause with "1=1" lets every builder append " and &lt;condition&gt;"
        /// without checking whether a condition came before it. A search with no arguments still
        /// yields a valid clause.
        /// </summary>
        private StringBuilder userWhere = new StringBuilder("1=1");
        private StringBuilder userMembershipWhere = new StringBuilder("1=1");
        private StringBuilder organizationWhere = new StringBuilder("1=1");
        private StringBuilder privatePartyWhere = new StringBuilder("1=1");

        // Predefined temptables
        private bool tmpTableForChildOrgs = false;
        /// <summary>
        /// Set by the name and autocompleter builders. The autocompleter also reads it to avoid
        /// adding a second name match when one is already in place.
        /// </summary>
        private bool tmpTableForDocNameMatches = false;
        /// <summary>
        /// Set when the to/from field resolves. One table then serves both the user and the
        /// organization conditions.
        /// </summary>
        private bool tmpTableForToFromField = false;
        private bool tmpTableForUserAllFields = false;
        private bool tmpTableForOrgAllFields = false;
        private bool tmpTableForChildOrgsAndPrivateParties = false;
        private bool tmpTableForUserFilterAllFields = false;
        private bool tmpTableForOrgFilterAllFields = false;

        /// <summary>
        /// Only stores its inputs; no SQL is built until GenerateWhereClauses is called.
        /// </summary>
        public EsdhPartyWhereClauseGenerator(EsdhPartySearchArguments args, SearchTemplates.SearchTemplatesParsing.SearchTemplateDefinition searchTemplateDef, bool includeDeactivatedMemberships = false)
        {
            this.searchArgs = new EsdhPartySearchArguments(args);
            this.includeDeactivatedMemberships = includeDeactivatedMemberships;
            stDef = searchTemplateDef;
        }

        /// <summary>
        /// Convenience entry point that uses a fresh generator for each call, so no state from an
        /// earlier search can leak into the result.
        /// </summary>
        public static WhereClauseParts GenerateWhereClauses(EsdhPartySearchArguments args, SearchTemplates.SearchTemplatesParsing.SearchTemplateDefinition stDef, bool includeDeactivatedMemberships = false)
        {
            var generator = new EsdhPartyWhereClauseGenerator(args, stDef, includeDeactivatedMemberships);
            return generator.GenerateWhereClauses();
        }

        /// <summary>
        /// The order of the builders matters. Name and the all-fields builders run before the
        /// autocompleter because it checks Name and tmpTableForDocNameMatches to choose its branch.
        /// BuildPreSelectStatements is called inside the object initializer after every builder, so
        /// it sees the final flag values.
        /// </summary>
        public WhereClauseParts GenerateWhereClauses()
        {
            this.BuildWhereClauseForResultTypes();
            this.BuildWhereClauseForSubTreeReference();
            this.BuildWhereClauseForActiveFilter();
            this.BuildWhereClauseForExcludeThisDocId();

            this.BuildWhereClauseForAllFields();
            this.BuildWhereClauseForFilterAllFields();
            this.BuildWhereClauseForName();
            this.BuildWhereClauseForToFromField();
            this.BuildWhereClauseForEmail();
            this.BuildWhereClauseForEmails();
            this.BuildwhereClauseForAddress();
            this.BuildWhereClauseForPhone();
            this.BuildWhereClauseForMobilePhone();
            this.BuildWhereClauseForCVR();
            this.BuildWhereClauseForCVR_P();
            this.BuildWhereClauseForDocSearchId();
            this.BuildWhereClauseForDocSearchIds();
            this.BuildWhereClauseForRelatedOrganizationDocSearchId();
            this.BuildWhereClauseForPartyDocIds();
            this.BuildWhereClauseForSynchronizationKey();
            this.BuildWhereClauseForAutoCompleterSearchString();

            this.BuildWhereClauseForSearchTemplates();

            return new WhereClauseParts
            {
                PreSelectStatements = BuildPreSelectStatements(),
                UserWhereClause = userWhere.ToString(),
                UserMembershipWhereClause = userMembershipWhere.ToString(),
                OrganizationWhereclause = organizationWhere.ToString(),
                Parameters = parameters
            };
        }

        /// <summary>
        /// Emits one block per set flag, in a fixed order. Returns an empty string when no flag is
        /// set and no extra statements were collected. These statements declare the table variables
        /// that the where clauses read, so they must run in the same batch, before the clauses.
        /// </summary>
        private string BuildPreSelectStatements()
        {
            StringBuilder statement = new StringBuilder("");

            if (this.tmpTableForChildOrgs)
            {
                // @referenceOrgId is put into the parameters by
                // BuildWhereClauseForSubTreeReference, the only place that sets this flag.
                statement.Append(@"
DECLARE @referenceChildOrgs TABLE (id INT primary key)
insert into @referenceChildOrgs 
select id from dbo.ChildOrganizations(@referenceOrgId, 1, 0);
");
            }

            // Same table as the plain child-org variant, plus contact-group organisations under
            // the top org of @Staffid's current membership with the address-list-owner trust code. The caller has to
            // supply @Staffid.
            if (tmpTableForChildOrgsAndPrivateParties)
            {
                statement.Append(@"
DECLARE @referenceChildOrgs TABLE (id INT primary key)
insert into @referenceChildOrgs 
select id from dbo.ChildOrganizations(@referenceOrgId, 1, 0)
union 	
select organizationId from organization 
	where organizationTopOrgId = (select orgId from Membership where Staffid=@Staffid and trustCode=" + ((int)TrustCodes.ADDRESSELISTOWNER).ToString() + @" and endDate>getDate())
	  and OrganizationType= (select name from OrganizationType where isContactGroup=1)
");
            }

            // Rows are full-text hits on the document title for @name. The rank column is filled
            // but only docid is read by the clauses built here.
            if (this.tmpTableForDocNameMatches)
            {
                statement.Append(
@"
DECLARE @docNameMatches TABLE (docid INT primary key, rank int)
insert into @docNameMatches 
select [key], rank from containstable(doc, docTitle, @name);
");
            }



            if (this.tmpTableForToFromField)
            {
                // A single id column holds both user and organization keys. Hits from doc,
                // userDetails and OrganizationDetails are unioned, and both the userId and
                // organizationId conditions look in it.
                statement.Append(
@"
DECLARE @toFromFieldMatches TABLE (useridOrOrgId INT primary key)
insert into @toFromFieldMatches
  select x0.[key] as id from containstable(doc, *, @toFromLike) x0
union
  select x1.[key] as id from containstable(userDetails, (MailserverAccountId,userEMail), @toFromLike) x1
union
  select x2.[key] as id from containstable(OrganizationDetails, (MailserverAccountId,organizationEMail), @toFromLike) x2
");
            }

            if (this.tmpTableForUserAllFields)
            {
                // Besides full-text hits on @like, a document also matches when its docSearchId
                // written as text equals the raw input. For example, typing "1234" finds
                // docSearchId 1234 even if the full-text index has no such term.
                statement.Append(
@"
DECLARE @userAllFieldMatches TABLE (userid INT primary key)
insert into @userAllFieldMatches
  select x0.[key] as id from containstable(doc, *, @like) x0
union
  select id from doc where cast(docSearchId as varchar(255)) = @likeUnSearchyfied
union
  select x1.[key] as id from containstable(userDetails, *, @like) x1
");
            }

            if (this.tmpTableForOrgAllFields)
            {
                // Organization counterpart of the user table above. It uses the same @like and
                // @likeUnSearchyfied parameters, with OrganizationDetails in place of userDetails.
                statement.Append(
@"
DECLARE @orgAllFieldMatches TABLE (organizationId INT primary key)
insert into @orgAllFieldMatches
  select x0.[key] as id from containstable(doc, *, @like) x0
union
  select id from doc where cast(docSearchId as varchar(255)) = @likeUnSearchyfied
union
  select x1.[key] as id from containstable(OrganizationDetails, *, @like) x1
");

            }
            if (tmpTableForUserFilterAllFields)
            {
                // Same shape as the all-fields tables but with the @Filterlike parameters. This
                // lets AllFields and FilterAllFields both apply as separate conditions in one
                // search.
                statement.Append(
@"
DECLARE @userFilterAllFieldMatches TABLE (userid INT primary key)
insert into @userFilterAllFieldMatches
  select x0.[key] as id from containstable(doc, *, @Filterlike) x0
union
  select id from doc where cast(docSearchId as varchar(255)) = @FilterlikeUnSearchyfied
union
  select x1.[key] as id from containstable(userDetails, *, @Filterlike) x1
");
            }
            if (tmpTableForOrgFilterAllFields)
            {
                // Organization counterpart for the filter text, paired with
                // @userFilterAllFieldMatches.
                statement.Append(
@"
DECLARE @orgFilterAllFieldMatches TABLE (organizationId INT primary key)
insert into @orgFilterAllFieldMatches
  select x0.[key] as id from containstable(doc, *, @Filterlike) x0
union
  select id from doc where cast(docSearchId as varchar(255)) = @FilterlikeUnSearchyfied
union
  select x1.[key] as id from containstable(OrganizationDetails, *, @Filterlike) x1
");
            }

            // Id-list statements from BuildWhereClauseForPartyDocIds go last, after all the
            // predefined table variables.
            if (!string.IsNullOrEmpty(preSelectStatements))
                statement.Append(preSelectStatements);
            return statement.ToString();
        }

        /// <summary>
        /// The organization condition opens with "(1=0" and each selected result type adds an "or"
        /// branch. If no organization type is selected, no organization matches. The membership
        /// category condition is only added when a user-type flag is set; otherwise memberships are
        /// not limited by category.
        /// </summary>
        private void BuildWhereClauseForResultTypes()
        {
            // For example, ResultTypes = TopOrganization | Teams produces " and (1=0 or
            // orgType.isTopOrganizationType = 1 or orgType.isteam = 1)".
            organizationWhere.Append(" and (1=0");
            if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.Users) ||
                searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.TeamMembersWithoutJobRole))
            {
                // For example, with only Users set this becomes " and ((1=0) or
                // trustCategory='job')". The mbr alias must exist in the caller's membership
                // query.
                userMembershipWhere.Append(" and ((1=0)");
                if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.Users))
                {
                    userMembershipWhere.Append(" or trustCategory='job'");
                }
                if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.TeamMembersWithoutJobRole))
                {
                    // Accepts team-member memberships only for staff who currently hold no
                    // membership in the job category, judged by an end date still in the future.
                    userMembershipWhere.Append(
                        @" or ((trustCategory = 'TeamMember') and
                                   not exists (select 1 from membership m2 join trustcode on trustcode.trustcode=m2.trustcode and trustcategory='job' 
                                                 where m2.StaffId = mbr.StaffId and enddate>getdate()
                                              )
                                  )");
                }
                userMembershipWhere.Append(")");
            }
            if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.TopOrganization))
                organizationWhere.Append(" or orgType.isTopOrganizationType = 1");
            if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.Authorities))
                organizationWhere.Append(" or orgType.isAuthority = 1");
            if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.NonSystemOrganizations))
                organizationWhere.Append(" or orgType.isRestricted = 0");
            // The else belongs to the inner if. With the access-group flag, either only groups the
            // staff member belongs to are returned, or all access groups. The first form reads
            // @staffId, which this method does not add to the parameters.
            if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.AccessGroups))
                if (searchArgs.ReturnOnlySecurityGroupsUserAreMemberOff)
                    organizationWhere.Append(" or (orgType.isAccessGroup = 1 and exists (select 1 from employeegroup where staffId=@staffId and GroupId=org.AccessGroupId))");
                else
                    organizationWhere.Append(" or orgType.isAccessGroup = 1");
            if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.ExternalParties))
                organizationWhere.Append(" or (orgType.isExternal = 1 and topOrgType.isPrivate = 0)");
            if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.PrivateParties))
                organizationWhere.Append(" or topOrgType.isPrivate = 1");
            if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.PrivateDistributionLists))
                organizationWhere.Append(" or topOrgType.isPrivate = 1 and orgType.isContactGroup = 1");
            if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.DistributionLists))
                organizationWhere.Append(" or orgType.isContactGroup = 1");
            if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.TopNodeForPrivateExternalParties))
                organizationWhere.Append(" or orgType.isPrivate = 1");
            if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.Teams))
                organizationWhere.Append(" or orgType.isteam = 1");
            organizationWhere.Append(")");

            // Block access to should be controlled
            var currentUserService = ObjectContainer.Instance.Resolve<PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService>();
            // Limited-access mode returns only restricted organizations. With no current user or
            // no organization id, nothing is returned. Privileged or system users get every
            // restricted organization; anyone else gets only those restricted to their own unit.
            if (this.searchArgs.ReturnOnlyPartiesWithLimittedAccess)
            {
                if (currentUserService.Context.CurrentUserInfo == null || !currentUserService.Context.CurrentUserInfo.OrganizationId.HasValue)
                    organizationWhere.Append(" and (0=1)");
                else
                {
                    if (currentUserService.Context.CurrentUserInfo.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.CanSeePartiesWithLimittedAccess) ||
                       currentUserService.Context.CurrentUserInfo.IsSystemUser)
                        organizationWhere.Append(" and (org.AccessRestrictedToUnitId is not null)");
                    else
                        organizationWhere.Append(" and (org.AccessRestrictedToUnitId = @CurrentUserOrgId)");
                }
            }
            else
            {
                // Normal mode. With no user, or a non-system user without an organization id, only
                // unrestricted organizations are returned. A non-privileged, non-system user
                // additionally sees organizations restricted to their own unit. Privileged and
                // system users get no restriction here.
                if (currentUserService.Context.CurrentUserInfo == null ||
                   (currentUserService.Context.CurrentUserInfo != null && !currentUserService.Context.CurrentUserInfo.IsSystemUser && !currentUserService.Context.CurrentUserInfo.OrganizationId.HasValue))
                    organizationWhere.Append(" and (org.AccessRestrictedToUnitId is null)");
                else
                {
                    if (!currentUserService.Context.CurrentUserInfo.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.CanSeePartiesWithLimittedAccess) && !currentUserService.Context.CurrentUserInfo.IsSystemUser)
                        organizationWhere.Append(" and (org.AccessRestrictedToUnitId is null or org.AccessRestrictedToUnitId = @CurrentUserOrgId)");
                }
            }

            // Added whenever the current user's organization is known, even when no appended
            // condition refers to it.
            if (currentUserService.Context.CurrentUserInfo != null && currentUserService.Context.CurrentUserInfo.OrganizationId.HasValue)
                parameters["@CurrentUserOrgId"] = currentUserService.Context.CurrentUserInfo.OrganizationId.Value;

            // Teams are excluded unless asked for explicitly, even when another flag such as
            // NonSystemOrganizations would otherwise match a team.
            if (!searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.Teams))
                organizationWhere.Append(" and orgType.isteam = 0");

        }

        private void BuildWhereClauseForSubTreeReference()
        {
            if (this.searchArgs.SubTreeReferenceOrgId != null)
            {
                // Organization part
                switch (searchArgs.SubTreeSelectionType)
                {
                    case EsdhPartySearchArguments.SubTreeReferenceType.ReferenceAndAllDescendants:
                        // When external parties are wanted, ancestry is tested per row through
                        // PathToOrganization instead of reading the prebuilt @referenceChildOrgs
                        // table, so the flag is cleared.
                        if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.ExternalParties))
                        {
                            organizationWhere.Append(" and ( exists (select id from  dbo.PathToOrganization([org].organizationid) where id=@referenceOrgId))");
                            tmpTableForChildOrgs = false;
                        }
                        else
                        {
                            organizationWhere.Append(" and org.organizationId in (select id from @referenceChildOrgs)");
                            tmpTableForChildOrgs = true;
                        }
                        break;
                    case EsdhPartySearchArguments.SubTreeReferenceType.AllDescendants:
                        // Same ancestry test as above but with the reference organization itself
                        // left out, giving descendants only.
                        organizationWhere.Append("and [org].organizationid <> @referenceOrgId and exists (select id from  dbo.PathToOrganization([org].organizationid) where id=@referenceOrgId)");
                        tmpTableForChildOrgs = false;
                        break;
                    case EsdhPartySearchArguments.SubTreeReferenceType.Children:
                        // Organizations whose direct parent is the reference organization; the
                        // person switch below instead keeps users belonging to the reference
                        // organization itself.
                        organizationWhere.Append(@" and exists (select 1
                                                      from organization childOrg, organization parentOrg
                                                     where childOrg.organizationId = org.organizationId
                                                       and parentOrg.organizationId = @referenceOrgId
                                                       and childOrg.organizationParentOrgId = parentOrg.organizationId)");
                        break;
                    case EsdhPartySearchArguments.SubTreeReferenceType.OutsideReferenceSubTree:
                        // The negated form of the child-org table, so it keeps everything outside
                        // the reference subtree, including rows unrelated to it.
                        organizationWhere.Append(" and org.organizationId not in (select id from @referenceChildOrgs)");
                        tmpTableForChildOrgs = true;
                        break;
                    case EsdhPartySearchArguments.SubTreeReferenceType.ReferenceAndPrivatePartiesAndAllDescendants:
                        organizationWhere.Append(" and org.organizationId in (select id from @referenceChildOrgs)");
                        tmpTableForChildOrgsAndPrivateParties = true;
                        break;

                    case EsdhPartySearchArguments.SubTreeReferenceType.AllSharedExternalParties:
                        // Only organizations get this case. The person switch has no matching
                        // case, so users are not filtered by it.
                        organizationWhere.Append(" and exists (select 1 from GetOrganizationTypeForOrganization(org.OrganizationTopOrgId) where isExternal=1 and isPrivate=0)");
                        break;

                }

                //Person part
                switch (searchArgs.SubTreeSelectionType)
                {
                    // The person switch sets tmpTableForChildOrgs the same way as the organization
                    // switch for the same case, so the final flag agrees with both clauses.
                    case EsdhPartySearchArguments.SubTreeReferenceType.ReferenceAndAllDescendants:
                        if (searchArgs.ResultTypes.HasFlag(EsdhPartySearchArguments.ResultObjectType.ExternalParties))
                        {
                            userWhere.Append(" and ( exists (select id from dbo.PathToOrganization([org].organizationid) where id=@referenceOrgId))");
                            tmpTableForChildOrgs = false;
                        }
                        else
                        {
                            userWhere.Append(" and org.organizationId in (select id from @referenceChildOrgs)");
                            tmpTableForChildOrgs = true;
                        }
                        break;
                    case EsdhPartySearchArguments.SubTreeReferenceType.AllDescendants:
                        userWhere.Append(" and [org].organizationid <> @referenceOrgId and exists (select id from  dbo.PathToOrganization([org].organizationid) where id=@referenceOrgId)");
                        tmpTableForChildOrgs = false;
                        break;
                    case EsdhPartySearchArguments.SubTreeReferenceType.Children:
                        // Users placed directly in the reference organization.
                        userWhere.Append(" and org.organizationId = @referenceOrgId");
                        break;
                    case EsdhPartySearchArguments.SubTreeReferenceType.OutsideReferenceSubTree:
                        userWhere.Append(" and org.organizationId not in (select id from @referenceChildOrgs)");
                        tmpTableForChildOrgs = true;
                        break;
                    case EsdhPartySearchArguments.SubTreeReferenceType.ReferenceAndPrivatePartiesAndAllDescendants:
                        userWhere.Append(" and org.organizationId in (select id from  @referenceChildOrgs)");
                        tmpTableForChildOrgsAndPrivateParties = true;
                        break;
                }
                parameters["@referenceOrgId"] = this.searchArgs.SubTreeReferenceOrgId.Value;
            }
        }

        /// <summary>
        /// Active requires active users, active organizations and a current membership. Inactive
        /// keeps users who are inactive or whose membership is outside its window. All adds no user
        /// or organization condition.
        /// </summary>
        private void BuildWhereClauseForActiveFilter()
        {
            if (this.searchArgs.ActiveFilter == EsdhPartySearchArguments.ActiveFilterType.Active)
            {
                userWhere.Append(" and " + EsdhPartyHandler.ActiveCondition("[user]"));
                organizationWhere.Append(" and " + EsdhPartyHandler.ActiveCondition("org"));
            }
            else if (this.searchArgs.ActiveFilter == EsdhPartySearchArguments.ActiveFilterType.Inactive)
            {
                var userCondition = EsdhPartyHandler.InactiveCondition("[user]");
                // The exact negation of the membership window used below. For start = now - 10
                // days and end = now + 10 days, this is false and the window is true; once end has
                // passed, this becomes true.
                var memberCondition = "(mbr.startDate >= getDate() or getDate() >= mbr.endDate)";
                userWhere.AppendFormat(" and ({0} or {1})", userCondition, memberCondition);
                organizationWhere.Append(" and " + EsdhPartyHandler.InactiveCondition("org"));
            }

            // All without deactivated memberships, and Active, both get the window. All with
            // deactivated memberships, and Inactive, leave memberships unfiltered by date.
            if ((!this.includeDeactivatedMemberships && this.searchArgs.ActiveFilter == EsdhPartySearchArguments.ActiveFilterType.All) ||
                 this.searchArgs.ActiveFilter == EsdhPartySearchArguments.ActiveFilterType.Active)
            {
                userMembershipWhere.Append(" and mbr.startDate < getDate() and getDate() < mbr.endDate ");
            }
        }

        private void BuildWhereClauseForExcludeThisDocId()
        {
            // A single id is compared against both userId and organizationId, so it excludes
            // whichever kind of party has that id.
            if (this.searchArgs.ExcludeThisDocId != null)
            {
                this.userWhere.Append(" and userId <> @excludeThisDocId");
                this.organizationWhere.Append(" and org.organizationId <> @excludeThisDocId");
                this.parameters["@excludeThisDocId"] = this.searchArgs.ExcludeThisDocId.Value;
            }
        }

        private void BuildWhereClauseForToFromField()
        {
            // The to/from filter is applied only when the input survives resolution. Null, empty
            // or unresolvable input adds nothing.
            var like = ResolveSearchString(searchArgs.ToFromField);
            if (!string.IsNullOrEmpty(like))
            {
                this.userWhere.Append(" and userId in (select useridOrOrgId from @toFromFieldMatches)");
                this.organizationWhere.Append(" and org.organizationId in ( select useridOrOrgId from @toFromFieldMatches)");
                this.tmpTableForToFromField = true;
                this.parameters["@toFromLike"] = like;
            }
        }

        private void BuildWhereClauseForAllFields()
        {
            // The raw text is kept for the exact docSearchId comparison, while the resolved text
            // drives the full-text matches.
            var searchString = this.searchArgs.AllFields;
            var searchStringResolved = ResolveSearchString(this.searchArgs.AllFields);
            if (!string.IsNullOrEmpty(searchStringResolved))
            {
                this.userWhere.Append(" and userId in (select userId from @userAllFieldMatches)");
                this.organizationWhere.Append(" and org.organizationId in ( select organizationId from @orgAllFieldMatches)");
                this.tmpTableForUserAllFields = true;
                this.tmpTableForOrgAllFields = true;
                this.parameters["@like"] = searchStringResolved;
                this.parameters["@likeUnSearchyfied"] = searchString;
            }
        }

        private void BuildWhereClauseForAutoCompleterSearchString()
        {
            // Three paths follow. Input containing '@' becomes an email or title prefix match.
            // Otherwise, either a name match plus CPR/CVR and email prefixes is added, or only the
            // email prefix and an exact CPR/CVR match.
            if (string.IsNullOrEmpty(this.searchArgs.AutoCompleterSearchString))
                return;

            if (searchArgs.AutoCompleterSearchString.Contains('@'))
            {
                this.userWhere.Append(" and ( userid in ((select userid from [user] u1 where u1.useremail like @AutoCompleterSearchStringAsEMail) union (select userid from [user] u2 where u2.doctitle like @AutoCompleterSearchStringAsEMail)))");
                this.organizationWhere.Append(" and (org.organizationid in ((select organizationid from organization o1 where o1.organizationemail like @AutoCompleterSearchStringAsEMail) union (select organizationid from organization o2 where o2.doctitle like @AutoCompleterSearchStringAsEMail)))");
                // Trimmed input plus "%" makes a LIKE prefix; for example "ann@ex" becomes
                // "ann@ex%". The input is not passed through ResolveSearchString here.
                this.parameters["@AutoCompleterSearchStringAsEMail"] = this.searchArgs.AutoCompleterSearchString.Trim() + "%";
            }
            else
            {
                // The search text is resolved twice, and the result of the second pass becomes
                // @name. Input that resolves to nothing adds no filter at all.
                var resolveAutoCompleterSearchString = ResolveSearchString(ResolveSearchString(this.searchArgs.AutoCompleterSearchString));
                if (!string.IsNullOrEmpty(resolveAutoCompleterSearchString))
                {
                    // Name was handled by BuildWhereClauseForName earlier, so this branch only
                    // adds a name match when no name filter exists yet.
                    if (string.IsNullOrEmpty(this.searchArgs.Name) && !tmpTableForDocNameMatches)
                    {
                        // By now the name builder has already run, so this assignment does not add
                        // a second name filter. It only changes this instance's copy.
                        this.searchArgs.Name = this.searchArgs.AutoCompleterSearchString;

                        this.userWhere.Append(" and (");
                        this.organizationWhere.Append(" and (");

                        var namesubselect = @"select docId from @docNameMatches";
                        this.tmpTableForDocNameMatches = true;
                        // A user matches on a title full-text hit, a CPR prefix or an email
                        // prefix. Organizations get the same three alternatives, using the CVR
                        // number column.
                        this.userWhere.AppendFormat(" userId in ({0} union select userId from [user] where userCPR like @CVR or userEmail like @AutoCompleterSearchStringAsEMail)", namesubselect);
                        this.organizationWhere.AppendFormat(" org.organizationId in ({0}  union select organizationid from organization where organizationemail like @AutoCompleterSearchStringAsEMail or organizationCVRNumber like @CVR)", namesubselect);

                        // For example, "123456-7890" becomes "1234567890%" when the hyphen is
                        // removed.
                        var cvrStriped = CPRUtility.StripCPRPrefixHyphen(this.searchArgs.AutoCompleterSearchString).Trim() + "%";
                        this.parameters["@CVR"] = cvrStriped;

                        long cvrNumber;
                        // When the stripped input is all digits, only an SQL comment is appended,
                        // so the filter itself is the same either way.
                        if (long.TryParse(cvrStriped.TrimEnd('%'), out cvrNumber))
                        {
                            this.organizationWhere.AppendFormat("/* digits only */", "");
                            this.userWhere.AppendFormat(" /* digits only */", "");
                        }

                        this.userWhere.Append(")");
                        this.organizationWhere.Append(")");

                        // @name is bound only on this branch, where no Name value existed, so it
                        // cannot replace a name parameter set earlier.
                        this.parameters["@AutoCompleterSearchStringAsEMail"] = this.searchArgs.AutoCompleterSearchString.Trim() + "%";
                        this.parameters["@name"] = resolveAutoCompleterSearchString;
                    }
                    else
                    {
                        // Here @CVR is the exact number, without the trailing '%' of the prefix
                        // match above.
                        this.userWhere.Append(" and ([user].useremail like @AutoCompleterSearchStringAsEMail or userCPR = @CVR)");
                        this.organizationWhere.Append(" and (org.organizationemail like @AutoCompleterSearchStringAsEMail or org.organizationCVRNumber = @CVR)");

                        this.parameters["@AutoCompleterSearchStringAsEMail"] = this.searchArgs.AutoCompleterSearchString.Trim() + "%";
                        var cvrStriped = CPRUtility.StripCPRPrefixHyphen(this.searchArgs.AutoCompleterSearchString).Trim();
                        this.parameters["@CVR"] = cvrStriped;
                    }
                }
            }

        }

        private void BuildWhereClauseForName()
        {
            // Runs before the autocompleter, and sets the flag that the autocompleter later
            // checks.
            var searchStringResolved = ResolveSearchString(this.searchArgs.Name);
            if (!string.IsNullOrEmpty(searchStringResolved))
            {
                var namesubselect = @"select docId from @docNameMatches";
                this.tmpTableForDocNameMatches = true;
                this.userWhere.AppendFormat(" and userId in ({0})", namesubselect);
                this.organizationWhere.AppendFormat(" and org.organizationId in ({0})", namesubselect);
                this.parameters["@name"] = searchStringResolved;
            }
        }

        private void BuildWhereClauseForEmail()
        {
            if (!string.IsNullOrEmpty(this.searchArgs.Email))
            {
                // An explicit search is an exact compare on the raw value. Otherwise it is a
                // full-text search on the resolved value, left out when that cannot be resolved.
                if (this.searchArgs.EmailSearchExplicit)
                {
                    this.userWhere.Append(" and useremail = @email");
                    this.organizationWhere.Append(" and org.organizationemail = @email");
                    this.parameters["@email"] = this.searchArgs.Email;
                }
                else
                {
                    var searchString = ResolveSearchString(this.searchArgs.Email);
                    if (string.IsNullOrEmpty(searchString))
                        return;
                    // Full-text search on the email column only, through the details tables'
                    // full-text indexes.
                    this.userWhere.Append(" and userId in (select [key] from containstable(userdetails, useremail, @email))");
                    this.organizationWhere.Append(" and org.organizationId in (select [key] from containstable(organizationdetails, organizationemail, @email))");
                    this.parameters["@email"] = searchString;
                }
            }
        }

        private void BuildWhereClauseForEmails()
        {
            // Each address is compared exactly, with no full-text resolution, and a null entry is
            // bound as an empty string. For two addresses the clause becomes " and
            // [user].useremail in (@emailListItem0, @emailListItem1)". An empty list adds nothing.
            if (searchArgs.EMails != null && searchArgs.EMails.Count > 0)
            {
                var emailParameterNames = new List<string>();
                var emailIndex = 0;
                foreach (var email in searchArgs.EMails)
                {
                    var parameterName = "@emailListItem" + emailIndex++;
                    this.parameters[parameterName] = email ?? string.Empty;
                    emailParameterNames.Add(parameterName);
                }
                var whereclause = " and {0} in (" + string.Join(", ", emailParameterNames) + ")";
                this.userWhere.Append(string.Format(whereclause, "[user].useremail"));
                this.organizationWhere.Append(string.Format(whereclause, "org.organizationemail"));
            }
        }

        private void BuildwhereClauseForAddress()
        {
            // One resolved value is searched across every address column at once, so a term
            // matching any single part, such as the city, is enough.
            var searchStringResolved = ResolveSearchString(this.searchArgs.Address);
            if (!string.IsNullOrEmpty(searchStringResolved))
            {
                this.userWhere.Append(@" and userId in 
             (select [key]
               from containstable(userdetails, (userAddressCO,
                                                userAddressRoadName, 
                                                userAddressHouseNumber,
                                                userAddressHouseLetter,
                                                userAddressFloor,
                                                userAddressDoor,
                                                userAddress1,
                                                userAddress2,
                                                userCountryCode,
                                                userPostalCode,
                                                userCity), @address
                                  )
              )");
                this.organizationWhere.Append(@" and org.organizationId in 
             (select [key]
               from containstable(organizationdetails, (organizationAddressCO,
                                                        organizationAddressRoadName, 
                                                        organizationAddressHouseNumber,
                                                        organizationAddressHouseLetter,
                                                        organizationAddressFloor,
                                                        organizationAddressDoor,
                                                        organizationAddress1,
                                                        organizationAddress2,
                                                        organizationCountryCode,
                                                        organizationPostalCode,
                                                        organizationCity), @address
                                  )
              )");
                this.parameters["@address"] = searchStringResolved;
            }
        }

        private void BuildWhereClauseForPhone()
        {
            // Users match on any of private, work or mobile phone, while organizations match only
            // on their main phone column.
            var searchStringResolved = ResolveSearchString(this.searchArgs.Phone);
            if (!string.IsNullOrEmpty(searchStringResolved))
            {
                this.userWhere.Append(" and userId in (select [key] from containstable(userdetails, (userprivatephone, userworkphone, usermobilephone), @phone))");
                this.organizationWhere.Append(" and org.organizationId in (select [key] from containstable(organizationdetails, organizationphone, @phone))");
                this.parameters["@phone"] = searchStringResolved;
            }
        }

        private void BuildWhereClauseForMobilePhone()
        {
            // Narrower than the phone filter: only the mobile phone columns are searched.
            var searchStringResolved = ResolveSearchString(this.searchArgs.MobilePhone);
            if (!string.IsNullOrEmpty(searchStringResolved))
            {
                this.userWhere.Append(" and userId in (select [key] from containstable(userdetails, usermobilephone, @mobilephone))");
                this.organizationWhere.Append(" and org.organizationId in (select [key] from containstable(organizationdetails, organizationmobilephone, @mobilephone))");
                this.parameters["@mobilephone"] = searchStringResolved;
            }
        }

        private void BuildWhereClauseForCVR()
        {
            // The same parameter serves the user CPR column and the organization CVR column, so
            // one number can match either kind of party. The match is exact, not a prefix.
            if (!string.IsNullOrEmpty(this.searchArgs.CVR))
            {
                this.userWhere.Append(" and userCPR = @exactCVR");
                this.organizationWhere.Append(" and org.organizationCVRNumber = @exactCVR");
                var cpr = CPRUtility.StripCPRHyphen(this.searchArgs.CVR);
                this.parameters["@exactCVR"] = cpr;
            }
        }

        private void BuildWhereClauseForCVR_P()
        {
            // Organizations only, compared with the raw value. Users get no condition, so they
            // still pass this filter.
            if (!string.IsNullOrEmpty(this.searchArgs.CVR_P))
            {
                this.organizationWhere.Append(" and org.organizationCVR_PNumber = @CVR_P");
                this.parameters["@CVR_P"] = this.searchArgs.CVR_P;
            }
        }

        private void BuildWhereClauseForDocSearchId()
        {
            // Exact match on the numeric search id for both users and organizations.
            if (this.searchArgs.DocSearchId != null)
            {
                this.userWhere.Append(" and [user].docSearchId = @docSearchId");
                this.organizationWhere.Append(" and org.docSearchId = @docSearchId");
                this.parameters["@docSearchId"] = this.searchArgs.DocSearchId.Value;
            }
        }

        private void BuildWhereClauseForDocSearchIds()
        {
            // One id is bound as @docSearchId. Several ids are written straight into an IN list,
            // so [3, 7] gives " and org.docSearchId in (3, 7)". An empty list adds nothing.
            if (this.searchArgs.DocSearchIds != null)
            {
                if (this.searchArgs.DocSearchIds.Count == 1)
                {
                    string clause = " and {0} = @docSearchId";
                    this.userWhere.Append(string.Format(clause, "[user].docSearchId"));
                    this.organizationWhere.Append(string.Format(clause, "org.docSearchId"));
                    this.parameters["@docSearchId"] = this.searchArgs.DocSearchIds[0];
                }
                else if (this.searchArgs.DocSearchIds.Count > 1)
                {
                    string clause = " and {0} in (" + string.Join(", ", this.searchArgs.DocSearchIds) + ")";
                    this.userWhere.Append(string.Format(clause, "[user].docSearchId"));
                    this.organizationWhere.Append(string.Format(clause, "org.docSearchId"));
                }
            }
        }

        private void BuildWhereClauseForRelatedOrganizationDocSearchId()
        {
            // Returns users whose organization has this search id. Organizations themselves are
            // excluded entirely by "1 = 0".
            if (this.searchArgs.RelatedOrganizationDocSearchId != null)
            {
                this.userWhere.Append(" and org.docSearchId = @relatedOrganizationDocSearchId");
                this.organizationWhere.Append(@" and 1 = 0");
                this.parameters["@relatedOrganizationDocSearchId"] = this.searchArgs.RelatedOrganizationDocSearchId.Value;
            }
        }

        private void BuildWhereClauseForPartyDocIds()
        {
            // A null list adds nothing, and so does an empty list, since neither count branch
            // below is taken.
            if (this.searchArgs.PartyDocIds == null)
                return;

            if (this.searchArgs.PartyDocIds.Count == 1)
            {
                var clause = " and {0} = @docId";
                this.userWhere.Append(string.Format(clause, "userId"));
                this.organizationWhere.Append(string.Format(clause, "org.organizationId"));
                this.parameters["@DocId"] = this.searchArgs.PartyDocIds[0];
            }
            else if (this.searchArgs.PartyDocIds.Count > 1)
            {
                // Several ids go through XML id lists built by a database helper. Its creation
                // statements go into preSelectStatements and its select becomes the IN subquery.
                // Two lists are built from the same ids, one for users and one for organizations,
                // each with its own variable and handle names.
                string createSelectStatement;
                string selectStatement;
                string idList;
                PrivaVia.Database.Utility.GenerateIdListAsXML(this.searchArgs.PartyDocIds.Select(i => (long)i).ToList(), "userIdList", "@userIdXMLHandle", "@userIdsAsXml", 1000, out createSelectStatement, out selectStatement, out idList);
                this.preSelectStatements += createSelectStatement;
                parameters.Add("userIdsAsXml", idList);
                this.userWhere.Append(string.Format(" and userId in ({0})", selectStatement));

                PrivaVia.Database.Utility.GenerateIdListAsXML(this.searchArgs.PartyDocIds.Select(i => (long)i).ToList(), "orgIdList", "@orgIdXMLHandle", "@orgIdsAsXml", 1000, out createSelectStatement, out selectStatement, out idList);
                this.preSelectStatements += createSelectStatement;
                parameters.Add("orgIdsAsXml", idList);
                this.organizationWhere.Append(string.Format(" and org.organizationId in ({0})", selectStatement));
            }
        }

        private void BuildWhereClauseForSynchronizationKey()
        {
            // Organizations match on their synchronization key. Users match when their staff
            // record has the same value in ADObjectGUID.
            if (!string.IsNullOrEmpty(this.searchArgs.SynchronizationKey))
            {
                this.organizationWhere.Append(" and org.synchronizationKey = @synchronizationKey");
                this.parameters["@synchronizationKey"] = this.searchArgs.SynchronizationKey;
                this.userWhere.Append(" and exists (select 1 from Employees where ADObjectGUID = @synchronizationKey and staffId = [user].StaffId)");
            }
        }

        private void BuildWhereClauseForFilterAllFields()
        {
            // Mirrors BuildWhereClauseForAllFields but fills separate parameters and tables, so
            // both filters can apply together.
            var searchString = this.searchArgs.FilterAllFields;
            var searchStringResolved = ResolveSearchString(this.searchArgs.FilterAllFields);
            if (!string.IsNullOrEmpty(searchStringResolved))
            {
                this.userWhere.Append(" and userId in (select userId from @userFilterAllFieldMatches)");
                this.organizationWhere.Append(" and org.organizationId in ( select organizationId from @orgFilterAllFieldMatches)");
                this.tmpTableForUserFilterAllFields = true;
                this.tmpTableForOrgFilterAllFields = true;
                this.parameters["@Filterlike"] = searchStringResolved;
                this.parameters["@FilterlikeUnSearchyfied"] = searchString;
            }
        }

        /// <summary>
        /// The template's generated SQL is used as an id subquery for both users and organizations.
        /// Its parameters are collected in a separate dictionary and then merged in, replacing any
        /// existing keys with the same name. Whitespace-only SQL adds nothing.
        /// </summary>
        private void BuildWhereClauseForSearchTemplates()
        {

            if (this.searchArgs.SearchTemplateSearchArgs == null
               || this.stDef == null)
                return;  // do nothing

            var searchTemplateParameters = new Dictionary<string, object>();


            var sql = this.stDef.GenerateSQL(this.searchArgs.SearchTemplateSearchArgs.ConditionValues, searchTemplateParameters);

            if (string.IsNullOrWhiteSpace(sql))
                return;

            this.userWhere.Append($" and [user].userid in ({sql})");
            this.organizationWhere.Append($" and org.organizationid in ({sql})");

            foreach (var param in searchTemplateParameters)
            {
                parameters[param.Key] = param.Value;
            }

        }

        /// <summary>
        /// Resolves a search expression to a string that can be used safely in fulltext expression in sql,
        /// if the expression contains illegal characters or are to complex to be resolved
        /// null is returned.
        /// Used to restrict the risk of sql injection.
        /// </summary>
        private string ResolveSearchString(string expression)
        {
            try
            {
                // Automatic wildcards are requested only in the AutoWildcardIfSimpleQuery mode. A
                // FormatException becomes null, which makes each caller skip its filter; any other
                // exception propagates.
                var hasWildCards = this.searchArgs.FullTextWildcardMode == EsdhPartySearchArguments.FullTextWildcardType.AutoWildcardIfSimpleQuery;
                return FullTextSearch.FixSearchStringForFullTextQuery(expression, hasWildCards);
            }
            catch (FormatException)
            {
                return null;
            }
        }


        /// <summary>
        /// Result handed to the caller. PreSelectStatements must run before the where clauses in
        /// the same batch, because it declares the table variables they read. Parameters is the
        /// generator's own dictionary, not a copy.
        /// </summary>
        public class WhereClauseParts
        {
            public string PreSelectStatements { get; set; }
            public string UserWhereClause { get; set; }
            public string UserMembershipWhereClause { get; set; }
            public string OrganizationWhereclause { get; set; }
            public Dictionary<string, object> Parameters { get; set; }
        }
    }
}
