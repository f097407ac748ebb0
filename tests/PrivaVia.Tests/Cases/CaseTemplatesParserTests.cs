/*
 * Checks the case template parser's import and export and the SQL behind the list of valid
 * template titles. The first test reads an inline template file from a UTF-8 stream, checks the
 * parsed items, writes the file back, reads that output again and then feeds in a file outside the
 * schema. The second test records the single statement sent when the valid titles are read.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Castle.MicroKernel.Registration;
using PrivaVia.Cabinet.Server.Server.CaseTemplates;
using PrivaVia.Cabinet.Server.Server.CaseTemplates.CaseTemplatesParsing;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Castle;
using PrivaVia.Rebus;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CaseTemplates;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Tests.Database;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.Cases
{
    // A case template file, as the import reads it (behind its licence check), checked against the
    // shipped CaseTemplates.xsd in the default CaseTemplates folder. The parser's handlers want the server's user service
    // (TestSetup) and its cache synchronisation bus, which the bus's start registers.
    public class CaseTemplatesParserTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so this start pairs with the
        /// Stop in Dispose once per test.
        /// </summary>
        public CaseTemplatesParserTests()
        {
            BusDriver.Start(context => new RebusUnitOfWorkForDBHandler(RebusTransactionHandlingType.ManualTransactionHandlingInMessageHandlers, context), false);
        }

        public void Dispose() => BusDriver.Stop();

        /// <summary>
        /// GetBytes writes no byte-order mark, and the new stream starts at position zero, so the
        /// parser reads the text from its first byte.
        /// </summary>
        private static MemoryStream Xml(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

        [Fact]
        public void A_template_file_is_read_with_its_items_and_one_outside_the_schema_is_refused()
        {
            // The import runs as a signed-in user.
            using var user = new CurrentUserImpersonator(new EsdhUserInfo { StaffId = 7 });
            var parser = new CaseTemplatesParser();
            // The name passed here and the file's Key attribute are both Permits, so the Key check
            // below can't tell which of the two was taken.
            var file = parser.Deserialize<CaseTemplatesDefinition>("Permits", Xml(
@"<CaseTemplates Key='Permits' xmlns='http://privavia.com/F2Service/CaseTemplates/schema/2018/02/22'>
  <CaseTemplate Title='Building permit'>
    <AttachedUnits><AttachedUnit Reference='unit.north'/></AttachedUnits>
    <Items>
      <Item Key='Keywords' Mandatory='true'><SelectedItem Reference='kw.fence'/><SelectedItem Reference='kw.shed'/></Item>
      <Item Key='Deadline' IsHidden='true'/>
    </Items>
  </CaseTemplate>
</CaseTemplates>"));

            var template = file.CaseTemplates.Single();
            Assert.Equal("Permits", file.Key);
            Assert.Equal("Building permit", template.Title);
            Assert.Equal("unit.north", template.AttachedUnits.Single().Reference);
            Assert.Equal(2, template.Items.Count);
            // Item keys come back as DataTemplateItem values in the file's order, Keywords first
            // and Deadline second.
            Assert.Equal(DataTemplateItem.Keywords, template.Items[0].Key);
            Assert.Equal(DataTemplateItem.Deadline, template.Items[1].Key);
            Assert.True(template.Items[0].IsMandatory);
            // Keywords has no IsHidden attribute and reads as false; Deadline has no Mandatory
            // attribute, and its flag isn't checked.
            Assert.False(template.Items[0].IsHidden);
            Assert.Equal(new[] { "kw.fence", "kw.shed" }, template.Items[0].SelectedItems.Select(s => s.Reference));
            Assert.True(template.Items[1].IsHidden);

            // The export writes what the import reads back.
            var exported = new MemoryStream();
            // ToArray copies the whole written buffer whatever the stream's position, so exported
            // needs no rewind before it is read back.
            parser.Serialize(file.Key, file, exported);
            Assert.Equal("kw.shed", parser.Deserialize<CaseTemplatesDefinition>("Permits", new MemoryStream(exported.ToArray()))
                .CaseTemplates.Single().Items[0].SelectedItems[1].Reference);

            // Colour is not a case template element, so the parser throws ParserException instead
            // of skipping it.
            Assert.Throws<ParserException>(() => parser.Deserialize<CaseTemplatesDefinition>("Bad", Xml(
                "<CaseTemplates Key='Bad' xmlns='http://privavia.com/F2Service/CaseTemplates/schema/2018/02/22'><CaseTemplate Title='X'><Colour/></CaseTemplate></CaseTemplates>")));
        }

        [Fact]
        public void A_user_reference_of_a_template_is_valid_when_a_user_has_its_party_number()
        {
            using var user = new CurrentUserImpersonator(new EsdhUserInfo { StaffId = 7 });
            // Using declarations end in reverse order when the method ends, so the recorder stops
            // before the user impersonation does.
            using var recorder = new StatementRecorder();
            // Nothing runs, so the rows are missing.
            Assert.ThrowsAny<Exception>(() => new CaseTemplateHandler().GetValidCaseTemplateTitles(CaseTemplateHandler.AccessCheck.FullAccessCheck));

            // A user reference's party number is the user's search id, not the staff id.
            Assert.Contains("left join [User] U on U.DocSearchId=IRP.PartyNumber", Assert.Single(recorder.Statements));
        }
    }
}
