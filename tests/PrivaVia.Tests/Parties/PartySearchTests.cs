/*
 * Tests how party searches build their SQL. EsdhPartyWhereClauseGenerator returns separate where
 * clauses for users, organisations and memberships, pre-select statements and a parameter
 * dictionary, and the tests check that search text reaches the SQL only as parameters. Each test
 * first calls PartyTestUser.SignIn, because clause generation reads the signed-in user's
 * organisation and privileges from the session. Tests that run service methods do so under a
 * StatementRecorder, which captures the single statement and returns no rows. ReadParties is
 * called by reflection on a hand-built DataTable, and the CPR/CVR tests rely on the default format
 * setting.
 */
using System.Data;
using System.Reflection;
using Castle.MicroKernel.Registration;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.CPort.ConfigurationAccess;
using PrivaVia.Cabinet.Server.Server.CPR;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CPR;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using PrivaVia.Tests.Database;
using Xunit;
using ResultType = PrivaVia.Product.F2.Common.EsdhPartySearchArguments.ResultObjectType;

namespace PrivaVia.Tests.Parties
{
    /// <summary>
    /// The session is static, so each test signs in again before generating clauses, and the last
    /// sign-in decides what the generator sees.
    /// </summary>
    internal static class PartyTestUser
    {
        /// <summary>Signs the user in through the server's own current-user service, as a session does.</summary>
        public static EsdhUserInfo SignIn(int? organizationId, EsdhUserInfo.HasPrivilegeProcType hasPrivilege = null)
        {
            // A null organisation id gives a user with no unit. The callback, when given, decides
            // every privilege check.
            var user = new EsdhUserInfo(7, "ab", "Anne", 0, new List<MembershipObject>(), hasPrivilege) { OrganizationId = organizationId };
            Session.Initialize(user);
            return user;
        }
    }

    public class PartySearchTests
    {
        [Fact]
        public void Search_criteria_go_into_both_where_clauses_as_parameters()
        {
            // Organisation 3 becomes the @CurrentUserOrgId parameter asserted at the end of this
            // test.
            PartyTestUser.SignIn(3);
            var args = new EsdhPartySearchArguments
            {
                ResultTypes = ResultType.Users | ResultType.ExternalParties,
                Name = "Anna' Hansen",
                CVR = "010183-2345",
                Email = "anna@x.dk",
                EmailSearchExplicit = true
            };

            var parts = EsdhPartyWhereClauseGenerator.GenerateWhereClauses(args, null);

            // Besides own parties, organisations whose type is external and whose top organisation
            // is not private are included.
            Assert.Contains(" or (orgType.isExternal = 1 and topOrgType.isPrivate = 0)", parts.OrganizationWhereclause);
            Assert.Contains("(org.AccessRestrictedToUnitId is null or org.AccessRestrictedToUnitId = @CurrentUserOrgId)", parts.OrganizationWhereclause);
            Assert.Contains("and userId in (select docId from @docNameMatches)", parts.UserWhereClause);
            Assert.Contains("and userCPR = @exactCVR", parts.UserWhereClause);
            Assert.Contains("and org.organizationCVRNumber = @exactCVR", parts.OrganizationWhereclause);
            Assert.Contains("and useremail = @email", parts.UserWhereClause);
            Assert.Contains("or trustCategory='job'", parts.UserMembershipWhereClause);
            Assert.Contains("containstable(doc, docTitle, @name)", parts.PreSelectStatements);
            // None of the generated SQL text holds the name, so the apostrophe in it never reaches
            // the SQL and can only affect parameter values.
            foreach (var clause in new[] { parts.UserWhereClause, parts.OrganizationWhereclause, parts.PreSelectStatements })
                Assert.DoesNotContain("Hansen", clause);
            // The name is split into words, each wrapped in double quotes and joined by AND for
            // containstable; the apostrophe is dropped, so "Anna' Hansen" gives "Anna" AND
            // "Hansen".
            Assert.Equal("\"Anna\" AND \"Hansen\"", parts.Parameters["@name"]);
            // The hyphen is removed, "010183-2345" giving "0101832345", and the one @exactCVR
            // parameter serves both the user CPR and the organisation CVR condition.
            Assert.Equal("0101832345", parts.Parameters["@exactCVR"]);
            Assert.Equal("anna@x.dk", parts.Parameters["@email"]);
            Assert.Equal(3, parts.Parameters["@CurrentUserOrgId"]);
        }

        [Fact]
        public void The_autocompleter_matches_a_number_by_prefix_alone_and_exactly_beside_a_name()
        {
            PartyTestUser.SignIn(3);
            var alone = EsdhPartyWhereClauseGenerator.GenerateWhereClauses(new EsdhPartySearchArguments { AutoCompleterSearchString = "010183-23" }, null);
            Assert.Contains("userCPR like @CVR", alone.UserWhereClause);
            // Alone, the autocompleter text is a prefix: "010183-23" loses its hyphen and gains
            // "%", giving "01018323%" for a like match.
            Assert.Equal("01018323%", alone.Parameters["@CVR"]);

            // Beside a name, the same kind of text is taken as a full number and matched exactly
            // with = as an alternative.
            var withName = EsdhPartyWhereClauseGenerator.GenerateWhereClauses(new EsdhPartySearchArguments { Name = "Anna", AutoCompleterSearchString = "010183-2345" }, null);
            Assert.Contains("or userCPR = @CVR)", withName.UserWhereClause);
            Assert.Equal("0101832345", withName.Parameters["@CVR"]);

            // An exact number beside the autocompleter's prefix keeps its own value.
            var withCvr = EsdhPartyWhereClauseGenerator.GenerateWhereClauses(new EsdhPartySearchArguments { CVR = "010183-2345", AutoCompleterSearchString = "010183" }, null);
            Assert.Contains("and userCPR = @exactCVR", withCvr.UserWhereClause);
            Assert.Equal("0101832345", withCvr.Parameters["@exactCVR"]);

            // Text containing "@" is matched against organisation email: " ann@x " is trimmed and
            // given a trailing "%", giving "ann@x%".
            var mail = EsdhPartyWhereClauseGenerator.GenerateWhereClauses(new EsdhPartySearchArguments { AutoCompleterSearchString = " ann@x " }, null);
            Assert.Contains("o1.organizationemail like @AutoCompleterSearchStringAsEMail", mail.OrganizationWhereclause);
            Assert.Equal("ann@x%", mail.Parameters["@AutoCompleterSearchStringAsEMail"]);
        }

        [Fact]
        public void All_fields_and_to_from_texts_each_match_their_own_text()
        {
            PartyTestUser.SignIn(3);
            var parts = EsdhPartyWhereClauseGenerator.GenerateWhereClauses(new EsdhPartySearchArguments { AllFields = "Anna", ToFromField = "Lee" }, null);

            // AllFields searches every userDetails column, while the to/from text searches only
            // the two mail columns, each with its own quoted parameter.
            Assert.Contains("containstable(userDetails, *, @like)", parts.PreSelectStatements);
            Assert.Contains("containstable(userDetails, (MailserverAccountId,userEMail), @toFromLike)", parts.PreSelectStatements);
            Assert.Equal("\"Anna\"", parts.Parameters["@like"]);
            Assert.Equal("\"Lee\"", parts.Parameters["@toFromLike"]);
        }

        [Fact]
        public void An_email_text_without_a_searchable_word_adds_no_full_text_condition()
        {
            PartyTestUser.SignIn(3);
            // "<>" holds no word to search for, so neither clause gets an email condition.
            var parts = EsdhPartyWhereClauseGenerator.GenerateWhereClauses(new EsdhPartySearchArguments { Email = "<>" }, null);

            Assert.DoesNotContain("@email", parts.UserWhereClause);
            Assert.DoesNotContain("@email", parts.OrganizationWhereclause);
        }

        [Fact]
        public void An_access_administrator_searches_active_parties_to_grant_node_access()
        {
            // The callback grants only AccessToCPort, the privilege the access-party search is run
            // with here.
            PartyTestUser.SignIn(3, (u, p) => p == RolePrivilege.PrivilegeTypeType.AccessToCPort);
            using (var recorder = new StatementRecorder())
            {
                // Nothing runs, so the rows are missing.
                Assert.ThrowsAny<IndexOutOfRangeException>(() => new ConfigurationAccessService().GetAccessParties("Anna"));

                var statement = Assert.Single(recorder.Statements);
                // Only active organisations are searched, and no condition for inactive ones is
                // added.
                Assert.Contains("org.docActive = 1", statement);
                Assert.DoesNotContain("docActive = 0", statement);
            }
        }

        [Fact]
        public void Parties_restricted_to_a_unit_are_shown_by_the_users_unit_and_privilege()
        {
            // The cases below: no unit with limited access gives 0=1, so nothing; no unit by
            // default gives only unrestricted parties; unit 3 with limited access gives only
            // parties restricted to that unit; the privilege with limited access gives any
            // restricted party; the privilege by default adds no restriction at all.
            var limited = new EsdhPartySearchArguments { ReturnOnlyPartiesWithLimittedAccess = true };

            PartyTestUser.SignIn(null);
            Assert.Contains("and (0=1)", EsdhPartyWhereClauseGenerator.GenerateWhereClauses(limited, null).OrganizationWhereclause);
            Assert.Contains("and (org.AccessRestrictedToUnitId is null)", EsdhPartyWhereClauseGenerator.GenerateWhereClauses(new EsdhPartySearchArguments(), null).OrganizationWhereclause);

            PartyTestUser.SignIn(3);
            Assert.Contains("and (org.AccessRestrictedToUnitId = @CurrentUserOrgId)", EsdhPartyWhereClauseGenerator.GenerateWhereClauses(limited, null).OrganizationWhereclause);

            PartyTestUser.SignIn(3, (u, p) => p == RolePrivilege.PrivilegeTypeType.CanSeePartiesWithLimittedAccess);
            Assert.Contains("and (org.AccessRestrictedToUnitId is not null)", EsdhPartyWhereClauseGenerator.GenerateWhereClauses(limited, null).OrganizationWhereclause);
            Assert.DoesNotContain("AccessRestrictedToUnitId", EsdhPartyWhereClauseGenerator.GenerateWhereClauses(new EsdhPartySearchArguments(), null).OrganizationWhereclause);
        }

        [Fact]
        public void A_fuzzy_search_by_name_and_email_stays_within_the_chosen_authority()
        {
            var user = PartyTestUser.SignIn(3);
            using (var recorder = new StatementRecorder())
            {
                // Nothing runs, so the rows are missing.
                Assert.ThrowsAny<IndexOutOfRangeException>(() => EsdhPartyHandler.GetPartiesFromPartyRegistryLike(
                    GetAllPartiesSelectionType.InternalToCurrentAuthority, 5, true, 10, "Anna", "anna@x.dk", null, false, false, user));

                // DIFFERENCE compares the SOUNDEX codes of two strings on a 0 to 4 scale, so = 4
                // keeps only the closest-sounding matches. The email text is also compared with
                // the name column, and the whole condition is limited to the current authority.
                Assert.Contains("WHERE 1=1 and authorityId = @currentAuthorityId AND (DIFFERENCE(name, @like) = 4 or DIFFERENCE(email, @email) = 4 or DIFFERENCE(name, @email) = 4)",
                    Assert.Single(recorder.Statements));
            }
        }

        [Fact]
        public void A_found_organisation_with_an_eight_digit_cvr_number_is_shown_as_having_one()
        {
            PartyTestUser.SignIn(3);
            // The table carries the columns ReadParties reads, each with its type; every text and
            // id is set to DBNull and every flag to false, so only the two values set below vary.
            var table = new DataTable();
            foreach (var column in new[] { "name", "CVRCPR", "eMail", "phone", "mobilePhone", "address1", "syncKey", "parentOrganizationName", "role",
                "membershipOrganizationTitle", "specificPartyName", "specificPartyEmail", "sentByEmailAdress", "sentByName", "CPRStatusCode", "Telefax", "Web", "ContactPerson" })
                table.Columns.Add(column, typeof(string));
            foreach (var column in new[] { "docId", "DocSearchId", "TopPartyId", "membershipId", "accessRestrictedToUnitID" })
                table.Columns.Add(column, typeof(int));
            foreach (var column in new[] { "IsExternal", "IsPrivate", "isActive", "isOrganization", "isDistributionList", "isTeam", "ProtectedAddress" })
                table.Columns.Add(column, typeof(bool));
            // The two rows are identical except for isOrganization, so any difference in HasCPR
            // comes from that flag alone.
            foreach (var isOrganization in new[] { true, false })
            {
                var row = table.NewRow();
                foreach (DataColumn column in table.Columns)
                    row[column] = column.DataType == typeof(bool) ? (object)false : DBNull.Value;
                row["isOrganization"] = isOrganization;
                row["CVRCPR"] = "12345678";
                table.Rows.Add(row);
            }

            // ReadParties is private and static, so it is found by reflection. Its single argument
            // is a tuple of the table and a dictionary, and the cast of null gives the tuple the
            // element type the method expects.
            var readParties = typeof(PartyGridItemHandler).GetMethod("ReadParties", BindingFlags.NonPublic | BindingFlags.Static);
            var items = (List<PartyGridItemDTO>)readParties.Invoke(null, new object[] { (table, (Dictionary<int, List<List<SearchTemplateSearchValue>>>)null) });

            // Eight digits count as a number for an organisation, where they form a CVR number.
            Assert.True(items[0].HasCPR);
            // A user's number is a CPR number, which is longer.
            Assert.False(items[1].HasCPR);
        }

        [Fact]
        public void Cpr_and_cvr_numbers_are_checked_against_the_configured_format_and_the_cpr_date()
        {
            // The default CPR.Format: a CPR number with or without its hyphen, or an eight-digit CVR number.
            Assert.True(CPRCVRUtility.IsValidCprNumber("010183-2345"));
            Assert.True(CPRCVRUtility.IsValidCprNumber("0101832345"));
            Assert.True(CPRCVRUtility.IsValidCprNumber("12345678"));
            Assert.False(CPRCVRUtility.IsValidCprNumber("1234567"));
            // The day 32 fails the CPR date check even though the digits fit the format.
            Assert.False(CPRCVRUtility.IsValidCprNumber("320183-2345"));
            // An invalid number is not looked up; a party search by it finds nothing without asking the database.
            Assert.Null(EsdhPartyHandler.GetPartiesFromCVRCPR("320183-2345", null, null));

            var lookup = new F2OrganizationCPRService().GetDataFromCPR(new GetDataFromCPRArgs { CPR = "310280-1234" });
            // "310280-1234" fits the format, but 31 February is no date, so the lookup returns
            // this error message instead of looking the number up.
            Assert.Equal("Invalid CPR/CVR: 310280-1234", lookup.ErrorMessage);
        }

    }
}
