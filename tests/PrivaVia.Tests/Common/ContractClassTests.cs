/*
 * Exercises behaviour of the contract classes: value equality and hashing of DTOs, upload checks
 * against size rules, splitting of the bcc list, building of period shelves, node search SQL,
 * copying of search arguments, XML output of a derived picture type, and unit checks on a user
 * with no memberships. Each fact builds its objects in place. The upload fact writes one temporary
 * file and deletes it in finally.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs;
using PrivaVia.Product.F2.Common.CleaningLists.TopLevelDTOs;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.FolderTrees;
using PrivaVia.Product.F2.Common.MailQueue;
using PrivaVia.Product.F2.Common.ManagementCabinet.DTOs;
using PrivaVia.Product.F2.Common.ManagementCabinet.Utility;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.PartyProperties.LayoutDTOs;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using Xunit;

namespace PrivaVia.Tests.Common
{
    // The shared contract classes (PrivaVia.Product.F2.Common) as the server and its clients use them.
    public class ContractClassTests
    {
        [Fact]
        public void Records_that_compare_equal_are_one_key_in_a_hash_set()
        {
            var value = new SearchTemplateStringSearchValue { Id = "a", Value = "x" };
            // Each pair must count as equal, even where some fields differ. The two
            // TemplateLocations differ only in Position and the two OrganizationTypeObjects only
            // in their first argument, so those values are left out of the comparison; the two
            // cleaning lists differ only inside SearchCriteria.
            var pairs = new (object, object)[]
            {
                (new Document { NodeId = 4, Title = "Budget" }, new Document { NodeId = 4, Title = "Budget" }),
                (new TemplateLocation { NodeId = 9, Position = 1 }, new TemplateLocation { NodeId = 9, Position = 2 }),
                (new MembershipObject { OrgId = 3, TrustCode = 1000, StaffId = 7 }, new MembershipObject { OrgId = 3, TrustCode = 1000, StaffId = 7 }),
                (new OrganizationTypeObject(1, "Unit", "Unit"), new OrganizationTypeObject(2, "Unit", "Unit")),
                (new CleaningListDTO { Id = 5, Name = "Old cases", SearchCriteria = new CleaningListCaseSearchCriteriaDTO { CaseTitle = "a" } },
                    new CleaningListDTO { Id = 5, Name = "Old cases", SearchCriteria = new CleaningListCaseSearchCriteriaDTO { CaseTitle = "b" } }),
                (new PartyGridItemDTO { DocId = 2, SearchTemplateValues = new List<SearchTemplateSearchValue> { value } },
                    new PartyGridItemDTO { DocId = 2, SearchTemplateValues = new List<SearchTemplateSearchValue> { value } }),
            };
            foreach (var (first, second) in pairs)
            {
                Assert.Equal(first, second);
                // Building a HashSet from the first object and finding the second in it checks
                // that GetHashCode agrees with Equals.
                Assert.Contains(second, new HashSet<object> { first });
            }
        }

        [Fact]
        public void Records_that_differ_in_a_compared_list_or_field_are_not_equal_either_way()
        {
            var values = new List<SearchTemplateSearchValue> { new SearchTemplateStringSearchValue { Id = "a", Value = "x" } };
            // Each pair differs in one compared member: an absent list against a filled one, a
            // list element, a month count or an organization id.
            var pairs = new (object, object)[]
            {
                (new PartyGridItemDTO { DocId = 2 }, new PartyGridItemDTO { DocId = 2, SearchTemplateValues = values }),
                (new F2Case { NodeId = 8 }, new F2Case { NodeId = 8, SearchTemplateValues = values }),
                (new CleaningListDossierSearchCriteriaDTO { DossierKeyWordIds = new List<int> { 1 } }, new CleaningListDossierSearchCriteriaDTO { DossierKeyWordIds = new List<int> { 2 } }),
                (new CleaningListDossierSearchCriteriaDTO { DossierMonthsSinceClosed = 12 }, new CleaningListDossierSearchCriteriaDTO { DossierMonthsSinceClosed = 24 }),
                (new EnumSearchArguments { TypeId = "x", OrganizationId = 1 }, new EnumSearchArguments { TypeId = "x", OrganizationId = 2 }),
            };
            foreach (var (first, second) in pairs)
            {
                // Both directions are checked, so neither side's Equals may overlook the
                // difference.
                Assert.False(first.Equals(second));
                Assert.False(second.Equals(first));
            }
        }

        [Fact]
        public void An_upload_rule_that_matches_as_an_error_blocks_the_upload()
        {
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf"));
            File.WriteAllBytes(file.FullName, new byte[2048]);
            try
            {
                var validator = new TransferValidatorDTO { LocalPatternString = @"^10\.", ValidFileTypes = { "pdf" } };
                // SizeFrom 1 is below the file's 2048 bytes whether it is counted in bytes or
                // kilobytes, and ResponseType Error makes the match block the upload instead of
                // warning.
                validator.UploadRules.Add(new UploadRule { ResponseType = UploadRuleResponseType.Error, ResponseMessage = "Too large", SizeFrom = 1 });

                var result = validator.CheckUpload(file, "192.168.1.2", 7, false);
                Assert.True(result.Error);
                // Only the matching rule's message is reported, and no warning is raised beside
                // the error.
                Assert.Equal(new[] { "Too large" }, result.ErrorMessages);
                Assert.False(result.Warning);
            }
            finally
            {
                file.Delete();
            }
        }

        [Fact]
        public void Blank_parts_of_the_bcc_receivers_are_skipped()
        {
            var entry = new MailQueueEntry { BccReceivers = "anna@example.org;;bo@example.org;" };
            // The empty part between the two semicolons and the empty part after the trailing one
            // are dropped, which leaves two addresses in their original order.
            Assert.Equal(new[] { "anna@example.org", "bo@example.org" }, entry.BccReceiverList.ConvertAll(a => a.Address));
        }

        [Fact]
        public void A_calendar_week_shelf_on_a_sunday_starts_with_the_monday_before()
        {
            var shelf = new ShelfDTO { NrOfPeriods = 2 };
            var sunday = new DateTime(2024, 6, 16);
            // The reference day is a Sunday and weeks start on Monday. The first period covers the
            // week that holds that Sunday and ends on the following Monday, where the second
            // period starts, so each period's end equals the next one's start.
            shelf.MkShelf(PeriodSize.CalendarWeek, new List<ClassificationDef>(), false, DayOfWeek.Monday, System.Globalization.CalendarWeekRule.FirstFourDayWeek, sunday);
            Assert.Equal(new DateTime(2024, 6, 17), shelf.Periods[0].EndDate);
            Assert.Equal(new DateTime(2024, 6, 17), shelf.Periods[1].StartDate);
        }

        [Fact]
        public void A_node_search_made_with_no_name_builds_its_where_clause()
        {
            // Only the node type is given, so the where clause holds one comparison and
            // SetBindVariables adds exactly one parameter.
            var args = new NodeSearchArguments(null, null, NodeTypes.Folder, null, null, null, null);
            var cmd = new SqlCommand();
            Assert.Equal("node.nodeType = @nodeType", args.WhereExpression(cmd, null, null));
            args.SetBindVariables(cmd, null, null);
            Assert.Equal(1, cmd.Parameters.Count);
        }

        [Fact]
        public void Changing_the_lists_of_a_copied_dossier_search_leaves_the_source_alone()
        {
            var source = new F2DossierSearchArguments { KeywordIds = new List<int> { 1 }, Flags = new List<int> { 2 } };
            // The copy constructor must give the copy its own lists, so changing them leaves the
            // source's lists as they were.
            var copy = new F2DossierSearchArguments(source);
            copy.KeywordIds.Add(3);
            copy.Flags.Clear();
            Assert.Equal(new[] { 1 }, source.KeywordIds);
            Assert.Equal(new[] { 2 }, source.Flags);
        }

        [Fact]
        public void A_party_properties_tab_with_the_blank_picture_is_written_as_xml()
        {
            var writer = new StringWriter();
            // XmlSerializer fails on a derived type it was not told about, so this must succeed
            // and name the derived picture class in the output.
            new XmlSerializer(typeof(PartyPropertiesTabDTO)).Serialize(writer, new PartyPropertiesTabDTO { PartyPictureDTO = new BlankPartyPictureDTO() });
            Assert.Contains("BlankPartyPictureDTO", writer.ToString());
        }

        [Fact]
        public void A_user_without_memberships_is_in_no_unit_and_holds_no_membership()
        {
            // A default EsdhUserInfo has no memberships, and both checks must return false instead
            // of throwing.
            var user = new EsdhUserInfo();
            Assert.False(user.IsInUnit(5));
            Assert.False(user.HasMembership(5, null));
        }
    }
}
