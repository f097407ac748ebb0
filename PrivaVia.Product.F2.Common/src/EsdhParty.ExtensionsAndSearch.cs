/*
 * Gathers the party helpers and the argument object used for party searches. Extension methods
 * derive a PartyCategory from an EsdhParty's type flags in a fixed order and work out display
 * initials, and a comparer matches parties by DocId. EsdhPartySearchArguments gets its starting
 * values from the default constructor or from Empty(), and is duplicated through the copy
 * constructor or Copy(). SameSearch compares two argument sets, and SearchDescription builds a
 * readable summary of them through the localizer and AppendLine. A limited search returns its
 * parties together with a flag saying the limit was exceeded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Functional;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using System.Linq;
using Newtonsoft.Json;

namespace PrivaVia.Product.F2.Common
{
    using Utility = PrivaVia.StringUtility.Utility;
    public static class EsdhPartyExtensions
    {
        /// <summary>
        /// A party counts as registered exactly when it has a DocId; Id plays no part here.
        /// </summary>
        public static bool IsInRegistry(this EsdhParty party) => party.DocId.HasValue;

        /// <summary>
        /// Throws InvalidOperationException, naming both Id and DocId, when none of the six type
        /// flags is set.
        /// </summary>
        public static PartyCategory ToPartyCategory(this EsdhParty party)
        {
            // The first true flag wins, so a party that is both IsPrivate and IsExternal comes
            // back as Private, and IsUser is consulted only when all five earlier flags are false.
            if (party.IsPrivate)
                return PartyCategory.Private;
            else if (party.IsExternal)
                return PartyCategory.External;
            else if (party.IsDistributionList)
                return PartyCategory.DistributionList;
            else if (party.IsTeam)
                return PartyCategory.Team;
            else if (party.IsOrganization)
                return PartyCategory.Unit;
            else if (party.IsUser)
                return PartyCategory.User;
            else
                throw new InvalidOperationException($"Unknown type of party encountered for party with id {party.Id} and docid {party.DocId}");
        }

        /// <summary>
        /// Returns the stored Initials when they hold non-whitespace text, otherwise derives them
        /// from Name, and gives an empty string when Name is null, empty or whitespace.
        /// </summary>
        public static string GetInitials(this EsdhParty party) 
        {
            // Whitespace-only Initials count as missing, so a value of "  " falls through to the
            // Name branch.
            if (!string.IsNullOrWhiteSpace(party.Initials))
                return party.Initials;
            return string.IsNullOrWhiteSpace(party.Name) ? string.Empty : Utility.GetInitials(party.Name);
        }
    }
    /// <summary>
    /// Parties are equal when their nullable DocIds match; two parties that both lack a DocId also
    /// compare equal, because null == null is true for Nullable&lt;int&gt;.
    /// </summary>
    public class EsdhPartySameDocIdEqualityComparer : GenericEqualityComparer<EsdhParty>
    {
        public EsdhPartySameDocIdEqualityComparer() : base((p1, p2) => p1.DocId == p2.DocId) { }
    }
    /// <summary>
    /// Mutable criteria for a party search: text fields, id filters, subtree and activity scope,
    /// result-type flags and optional search-template conditions.
    /// </summary>
    public class EsdhPartySearchArguments 
        : ISearchArguments
        , Common.SearchTemplates.Utility.ISearchTemplateArgs
    {
        /// <summary>
        /// Inserted by AppendLine between entries when SearchDescription is asked for new lines.
        /// </summary>
        private const string NEW_LINE = "\n";

        // Default constructor
        public EsdhPartySearchArguments()
        {
            // Members not set here keep their type defaults: PartyDocIds stays null,
            // SubTreeSelectionType is ReferenceAndAllDescendants and FullTextWildcardMode is
            // Explicit, the zero members of their enums.
            ResultTypes = ResultObjectType.AllButTeams;
            ReturnOnlySecurityGroupsUserAreMemberOff = true;
            ActiveFilter = ActiveFilterType.All;
            EMails = new List<string>();
            DocSearchIds = new List<int>();
        }
        // Copy constructor
        public EsdhPartySearchArguments(EsdhPartySearchArguments copyFrom)
        {
            // Scalars and strings are copied, but EMails, DocSearchIds and PartyDocIds are
            // assigned by reference, so the copy and the source share those lists and a change to
            // one shows in the other.
            ResultTypes = copyFrom.ResultTypes;
            SubTreeReferenceOrgId = copyFrom.SubTreeReferenceOrgId;
            SubTreeSelectionType = copyFrom.SubTreeSelectionType;
            ActiveFilter = copyFrom.ActiveFilter;
            ExcludeThisDocId = copyFrom.ExcludeThisDocId;
            AllFields = copyFrom.AllFields;
            ToFromField = copyFrom.ToFromField;
            Name = copyFrom.Name;
            Email = copyFrom.Email;
            EMails = copyFrom.EMails;
            EmailSearchExplicit = copyFrom.EmailSearchExplicit;
            Address = copyFrom.Address;
            Phone = copyFrom.Phone;
            MobilePhone = copyFrom.MobilePhone;
            CVR = copyFrom.CVR;
            CVR_P = copyFrom.CVR_P;
            DocSearchId = copyFrom.DocSearchId;
            DocSearchIds = copyFrom.DocSearchIds;
            RelatedOrganizationDocSearchId = copyFrom.RelatedOrganizationDocSearchId;
            PartyDocIds = copyFrom.PartyDocIds;
            SynchronizationKey = copyFrom.SynchronizationKey;
            AutoCompleterSearchString = copyFrom.AutoCompleterSearchString;
            AutoCompleterCPR_CVRSearch = copyFrom.AutoCompleterCPR_CVRSearch;
            FullTextWildcardMode = copyFrom.FullTextWildcardMode;
            ReturnOnlySecurityGroupsUserAreMemberOff = copyFrom.ReturnOnlySecurityGroupsUserAreMemberOff;
            ReturnOnlyPartiesWithLimittedAccess = copyFrom.ReturnOnlyPartiesWithLimittedAccess;
            MembershipSelection = copyFrom.MembershipSelection;
            FilterAllFields = copyFrom.FilterAllFields;

            // Template args are duplicated through their own Copy() rather than shared; when the
            // source has none, the copy keeps null.
            if (copyFrom.SearchTemplateSearchArgs != null)
                SearchTemplateSearchArgs = copyFrom.SearchTemplateSearchArgs.Copy();
        }

        /// <summary>
        /// Builds an explicit baseline that differs from the default constructor:
        /// ResultObjectType.All including teams, ReturnOnlySecurityGroupsUserAreMemberOff off,
        /// automatic wildcards, Children subtree selection, fresh empty lists and an empty
        /// SearchTemplateSearchArgs.
        /// </summary>
        public static EsdhPartySearchArguments Empty() {
            // The object initializer runs after the default constructor, so DocSearchIds keeps the
            // empty list created there even though it is not listed here.
            return new EsdhPartySearchArguments
            {
                ExcludeThisDocId = null,
                AllFields = null,
                ToFromField = null,
                Name = null,
                Email = null,
                EMails = new List<string>(),
                EmailSearchExplicit = false,
                Address = null,
                Phone = null,
                MobilePhone = null,
                CVR = null,
                CVR_P = null,
                DocSearchId = null,
                RelatedOrganizationDocSearchId = null,
                PartyDocIds = new List<int>(),
                SynchronizationKey = null,
                AutoCompleterSearchString = null,
                AutoCompleterCPR_CVRSearch = false,
                ReturnOnlySecurityGroupsUserAreMemberOff = false,
                ReturnOnlyPartiesWithLimittedAccess = false,
                FullTextWildcardMode = FullTextWildcardType.AutoWildcardIfSimpleQuery,
                ActiveFilter = ActiveFilterType.All,
                ResultTypes = ResultObjectType.All,
                SubTreeReferenceOrgId = null,
                MembershipSelection = UserMembershipSelectionType.All,
                SubTreeSelectionType = SubTreeReferenceType.Children,
                FilterAllFields = null,
                SearchTemplateSearchArgs = new SearchTemplates.Utility.SearchTemplateSearchArgs()
            };
        }

        /// <summary>
        /// Strings go through AreSameNullAsEmpty, so null and "" count as equal, while ids, flags
        /// and enums use ==. PartyDocIds and EMails are compared by reference, so a Copy() of this
        /// instance matches but an equal list held by a separate object does not. The last clause
        /// looks only at this instance: when it holds any template condition values, the result is
        /// false whatever sa contains.
        /// </summary>
        public bool SameSearch(ISearchArguments sa) => sa is EsdhPartySearchArguments x 
                                                     && ExcludeThisDocId == x.ExcludeThisDocId
                                                     && Utility.AreSameNullAsEmpty(AllFields, x.AllFields)
                                                     && Utility.AreSameNullAsEmpty(ToFromField, x.ToFromField)
                                                     && Utility.AreSameNullAsEmpty(Name, x.Name)
                                                     && Utility.AreSameNullAsEmpty(Email, x.Email)
                                                     && EmailSearchExplicit == x.EmailSearchExplicit
                                                     && Utility.AreSameNullAsEmpty(Address, x.Address)
                                                     && Utility.AreSameNullAsEmpty(Phone, x.Phone)
                                                     && Utility.AreSameNullAsEmpty(MobilePhone, x.MobilePhone)
                                                     && Utility.AreSameNullAsEmpty(CVR, x.CVR)
                                                     && Utility.AreSameNullAsEmpty(CVR_P, x.CVR_P)
                                                     && DocSearchId == x.DocSearchId
                                                     && RelatedOrganizationDocSearchId == x.RelatedOrganizationDocSearchId
                                                     && PartyDocIds == x.PartyDocIds
                                                     && EMails == x.EMails
                                                     && SynchronizationKey == x.SynchronizationKey
                                                     && Utility.AreSameNullAsEmpty(AutoCompleterSearchString, x.AutoCompleterSearchString)
                                                     && AutoCompleterCPR_CVRSearch == x.AutoCompleterCPR_CVRSearch
                                                     && ReturnOnlySecurityGroupsUserAreMemberOff == x.ReturnOnlySecurityGroupsUserAreMemberOff
                                                     && ReturnOnlyPartiesWithLimittedAccess == x.ReturnOnlyPartiesWithLimittedAccess
                                                     && FullTextWildcardMode == x.FullTextWildcardMode
                                                     && ActiveFilter == x.ActiveFilter
                                                     && ResultTypes == x.ResultTypes
                                                     && SubTreeReferenceOrgId == x.SubTreeReferenceOrgId
                                                     && MembershipSelection == x.MembershipSelection
                                                     && SubTreeSelectionType == x.SubTreeSelectionType
                                                     && Utility.AreSameNullAsEmpty(FilterAllFields, x.FilterAllFields)
                                                     && (SearchTemplateSearchArgs == null || SearchTemplateSearchArgs.ConditionValues == null || !SearchTemplateSearchArgs.ConditionValues.Any());

        /// <summary>
        /// Goes through the copy constructor, so the copy shares the three lists described there.
        /// </summary>
        public ISearchArguments Copy() => new EsdhPartySearchArguments(this);
        /// <summary>
        /// Bit flags meant to be combined with |; the composite members below are unions of the
        /// single bits.
        /// </summary>
        [Flags]
        public enum ResultObjectType
        {
            Users = 0x1,
            TopOrganization = 0x2,
            Authorities = 0x4,
            NonSystemOrganizations = 0x8,
            AccessGroups = 0x10,
            ExternalParties = 0x20,
            DistributionLists = 0x40,
            TopNodeForPrivateExternalParties = 0x80,
            Teams = 0x100,
            TeamMembersWithoutJobRole = 0x200,
            PrivateParties = 0x400,
            PrivateDistributionLists = 0x800,
            /// <summary>
            /// 0x420 is ExternalParties (0x20) | PrivateParties (0x400).
            /// </summary>
            ExternalAndPrivateParties = 0x420,
            /// <summary>
            /// 0x6f = 0x1 | 0x2 | 0x4 | 0x8 | 0x20 | 0x40, that is Users, TopOrganization,
            /// Authorities, NonSystemOrganizations, ExternalParties and DistributionLists;
            /// AccessGroups (0x10) and TopNodeForPrivateExternalParties (0x80) are not set.
            /// </summary>
            AllButTeamsAccessGroupsAndPrivateParties = 0x6f, // All but Teams Members, and private parties
            AllButTeamsAndAccessGroups = AllButTeamsAccessGroupsAndPrivateParties | PrivateParties,
            AllButTeams = AllButTeamsAndAccessGroups | AccessGroups,
            /// <summary>
            /// Worked through: AllButTeamsAndAccessGroups is 0x46f, AllButTeams is 0x47f and All is
            /// 0x77f. TopNodeForPrivateExternalParties, PrivateDistributionLists, Membership and
            /// Position therefore lie outside All and must be added explicitly.
            /// </summary>
            All = AllButTeams | Teams | TeamMembersWithoutJobRole,
            Membership = 0x1000,
            Position = 0x2000,
        }
        public enum UserMembershipSelectionType
        {
            All,
            /// <summary>
            /// When PickOne is chosen, SearchDescription adds the "Do not show roles for parties"
            /// entry.
            /// </summary>
            PickOne
        }
        /// <summary>
        /// SearchDescription localizes the member name with a "#SubTreeSelectionType" suffix, so
        /// renaming a member changes the text key it looks up.
        /// </summary>
        public enum SubTreeReferenceType
        {
            ReferenceAndAllDescendants,
            AllDescendants,
            Children,
            OutsideReferenceSubTree,
            ReferenceAndPrivatePartiesAndAllDescendants,
            AllSharedExternalParties,
            None,
            OrgRoles
        }
        /// <summary>
        /// Empty() picks AutoWildcardIfSimpleQuery, while the default constructor leaves Explicit,
        /// the zero value.
        /// </summary>
        public enum FullTextWildcardType
        {
            Explicit,
            AutoWildcardIfSimpleQuery
        }
        public enum ActiveFilterType
        {
            All,
            Active,
            Inactive
        }
        /// <summary>
        /// Holds a combination of ResultObjectType bits, not necessarily a single member.
        /// </summary>
        public ResultObjectType ResultTypes { get; set; }
        /// <summary>
        /// When null, SearchDescription reports a full-registry search and does not mention
        /// SubTreeSelectionType.
        /// </summary>
        public int? SubTreeReferenceOrgId { get; set; }
        public SubTreeReferenceType SubTreeSelectionType { get; set; }
        public ActiveFilterType ActiveFilter { get; set; }
        public UserMembershipSelectionType MembershipSelection { get; set; }
        public int? ExcludeThisDocId { get; set; }
        public string AllFields { get; set; }
        public string ToFromField { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public List<string> EMails { get; set; }
        /// <summary>
        /// Switches only the label SearchDescription uses for Email, and takes part in SameSearch.
        /// </summary>
        public bool EmailSearchExplicit { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string MobilePhone { get; set; }
        public string CVR { get; set; }
        public string CVR_P { get; set; }
        public int? DocSearchId { get; set; }
        public List<int> DocSearchIds { get; set; }
        public int? RelatedOrganizationDocSearchId { get; set; }
        public List<int> PartyDocIds { get; set; }
        public string SynchronizationKey { get; set; }
        public string AutoCompleterSearchString { get; set; }
        public bool AutoCompleterCPR_CVRSearch { get; set; }
        public bool ReturnOnlySecurityGroupsUserAreMemberOff { get; set; }
        /// <summary>
        /// Sub parties might be chosen if they are private external parties.
        /// </summary>
        public bool ReturnOnlyPartiesWithLimittedAccess { get; set; }
        public FullTextWildcardType FullTextWildcardMode { get; set; }
        public string FilterAllFields { get; set; }
        public string ListTitle { get; set; }

        #region Localization *** DO NOT REMOVE, TO MAKE SURE TEXTS ARE EXTRACTED BY gettext.exe
        /// <summary>
        /// Each _(...) call in this class passes its text through FileLocalizer.Default.Localize
        /// before ToUpper.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        #endregion
        /// <summary>
        /// May be null; SearchDescription then lists no template conditions, and SameSearch treats
        /// null as having none.
        /// </summary>
        public SearchTemplates.Utility.SearchTemplateSearchArgs SearchTemplateSearchArgs { get; set; }

        /// <summary>
        /// Lists the set criteria in a fixed order: text fields, ids, access and activity notes,
        /// then the subtree or full-registry scope, then template conditions. Labels are localized
        /// and upper-cased, values are quoted, and most entries end in "; ". For example, a
        /// default-constructed instance with AllFields = "smith", with labels returned unchanged
        /// and no new lines, gives SEARCH WORDS("smith"); INACTIVE PARTIES INCLUDED; FULL REGISTRY.
        /// </summary>
        public string SearchDescription(bool useNewLines)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            bool appendWithNewLine = useNewLines;
            if (!string.IsNullOrEmpty(AllFields)) AppendLine(sb, appendWithNewLine, _("Search words").ToUpper() + "(\"" + AllFields + "\"); ");
            if (!string.IsNullOrEmpty(ToFromField)) AppendLine(sb, appendWithNewLine, _("Name/Email fulltext").ToUpper() + "(\"" + ToFromField + "\"); ");
            if (!string.IsNullOrEmpty(Name)) AppendLine(sb, appendWithNewLine, _("Name").ToUpper() + "(\"" + Name + "\"); ");
            // EmailSearchExplicit changes only the label; the Email value is quoted the same way
            // in both cases.
            if (!string.IsNullOrEmpty(Email)) AppendLine(sb, appendWithNewLine, (EmailSearchExplicit ? _("EMail") : _("EMail fulltext")).ToUpper() + "(\"" + Email + "\"); ");
            if (!string.IsNullOrEmpty(Address)) AppendLine(sb, appendWithNewLine, _("Address").ToUpper() + "(\"" + Address + "\"); ");
            if (!string.IsNullOrEmpty(Phone)) AppendLine(sb, appendWithNewLine, _("Phone").ToUpper() + "(\"" + Phone + "\"); ");
            if (!string.IsNullOrEmpty(MobilePhone)) AppendLine(sb, appendWithNewLine, _("MobilePhone").ToUpper() + "(\"" + MobilePhone + "\"); ");
            if (!string.IsNullOrEmpty(CVR)) AppendLine(sb, appendWithNewLine, _("CVRCPR").ToUpper() + "(\"" + CVR + "\"); ");
            if (!string.IsNullOrEmpty(CVR_P)) AppendLine(sb, appendWithNewLine, _("CVR P").ToUpper() + "(\"" + CVR_P + "\"); ");
            if (DocSearchId.HasValue) AppendLine(sb, appendWithNewLine, _("DocSearchId").ToUpper() + "(\"" + DocSearchId + "\"); ");
            // DocSearchId and DocSearchIds share the DocSearchId label, so two such entries appear
            // when both are set, the list joined by commas.
            if (DocSearchIds != null && DocSearchIds.Count > 0) AppendLine(sb, appendWithNewLine, _("DocSearchId").ToUpper() + "(\"" + string.Join(",", DocSearchIds) + "\"); ");
            if (!string.IsNullOrEmpty(SynchronizationKey)) AppendLine(sb, appendWithNewLine, _("Synchronization key").ToUpper() + "(\"" + SynchronizationKey + "\"); ");
            if (PartyDocIds != null && PartyDocIds.Count > 0) AppendLine(sb, appendWithNewLine, _("Internal Party Id.").ToUpper() + "(\"" + string.Join(",", PartyDocIds) + "\"); ");
            if (ReturnOnlyPartiesWithLimittedAccess) AppendLine(sb, appendWithNewLine, _("Only parties with limitted access").ToUpper() + "; ");
            // Only the All filter is described; Active or Inactive leave no entry.
            if (ActiveFilter == ActiveFilterType.All) AppendLine(sb, appendWithNewLine, _("Inactive parties included").ToUpper() + "; ");
            // One of these two branches is always taken, so the result is never empty. The
            // full-registry entry, unlike most others, has no trailing separator.
            if (SubTreeReferenceOrgId != null) AppendLine(sb, appendWithNewLine, _("Subtree search").ToUpper() + "(\"" + _(SubTreeSelectionType.ToString() + "#SubTreeSelectionType") + "\"); ");
            else AppendLine(sb, appendWithNewLine, _("Full registry").ToUpper());
            if (MembershipSelection == UserMembershipSelectionType.PickOne) AppendLine(sb, appendWithNewLine, _("Do not show roles for parties").ToUpper() + ";");
            if (!string.IsNullOrEmpty(FilterAllFields)) AppendLine(sb, appendWithNewLine, _("Contains text").ToUpper() + ";");

            if (SearchTemplateSearchArgs != null)
            {
                // Only conditions whose HasCondition is true are listed, each written as its
                // TupleDiffRepresentation Item1 followed directly by Item2, with nothing in
                // between.
                var conditions = SearchTemplateSearchArgs.ConditionValues
                                    .Where(c => c.HasCondition())
                                    .Select(c => c.TupleDiffRepresentation()).ToList();

                foreach (var condition in conditions)
                {
                    AppendLine(sb, appendWithNewLine, condition.Item1 + condition.Item2);
                }
            }

            return sb.ToString();
        }
        /// <summary>
        /// NEW_LINE goes before the text only when new lines are wanted and the builder already
        /// holds something, so the first entry never starts with a line break. Without new lines,
        /// entries run together and rely on their own "; " endings.
        /// </summary>
        private static void AppendLine(System.Text.StringBuilder sb, bool appendWithNewLine, string text) => sb.Append((appendWithNewLine && sb.Length > 0 ? NEW_LINE : "") + text);

        /// <summary>
        /// Returns false whatever ActiveFilter holds.
        /// </summary>
        public bool HasActiveFilter()
        {
            return false;
        }
    }
    /// <summary>
    /// Pairs the found parties with the MaxResultsExceeded flag; Parties stays null until assigned,
    /// since the constructor sets nothing.
    /// </summary>
    public class EsdhPartySearchWithLimitReturnValue
    {
        public List<EsdhParty> Parties { get; set; }
        public bool MaxResultsExceeded { get; set; }
        public EsdhPartySearchWithLimitReturnValue()
        {
        }
    }
}
