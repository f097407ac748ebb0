using System;
using System.IO;
using System.Linq;
using System.Text;
using Castle.MicroKernel.Registration;
using PrivaVia.Cabinet.Server.Server.CaseTemplates.CaseTemplatesParsing;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.DBAppSettings;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.CaseTemplates;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.Cases
{
    // A case template file, as the import reads it (behind its licence check), checked against the
    // shipped CaseTemplates.xsd in the default CaseTemplates folder. The parser's handlers want a
    // user and a cache bus: the task guide validator's stand-ins, in a domain of its own so that the
    // other tests' container stays as it is.
    public class CaseTemplatesParserTests
    {
        public class Run : MarshalByRefObject
        {
            public void Test()
            {
                ObjectContainer.Instance.Register(
                    Component.For<IDBAppSettingsWrapper>().ImplementedBy<AppSettingToDBAppSettingWrapper>(),
                    Component.For<ICurrentUserService>().ImplementedBy<DummyCurrentUserService>(),
                    Component.For<ICBus>().ImplementedBy<DummyCBus>(),
                    Component.For<ICSyncBus>().ImplementedBy<DummyCSyncBus>());
                // The parser's exceptions do not cross domains: their text does.
                try { new CaseTemplatesParserTests().ReadTemplates(); } catch (Exception e) { throw new Exception(e.ToString()); }
            }
        }

        [Fact]
        public void A_template_file_is_read_with_its_items_and_one_outside_the_schema_is_refused()
        {
            var domain = AppDomain.CreateDomain("CaseTemplates", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                ((Run)domain.CreateInstanceAndUnwrap(typeof(Run).Assembly.FullName, typeof(Run).FullName)).Test();
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static MemoryStream Xml(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

        private void ReadTemplates()
        {
            var parser = new CaseTemplatesParser();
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
            Assert.Equal(DataTemplateItem.Keywords, template.Items[0].Key);
            Assert.Equal(DataTemplateItem.Deadline, template.Items[1].Key);
            Assert.True(template.Items[0].IsMandatory);
            Assert.False(template.Items[0].IsHidden);
            Assert.Equal(new[] { "kw.fence", "kw.shed" }, template.Items[0].SelectedItems.Select(s => s.Reference));
            Assert.True(template.Items[1].IsHidden);

            // The export writes what the import reads back.
            var exported = new MemoryStream();
            parser.Serialize(file.Key, file, exported);
            Assert.Equal("kw.shed", parser.Deserialize<CaseTemplatesDefinition>("Permits", new MemoryStream(exported.ToArray()))
                .CaseTemplates.Single().Items[0].SelectedItems[1].Reference);

            Assert.Throws<ParserException>(() => parser.Deserialize<CaseTemplatesDefinition>("Bad", Xml(
                "<CaseTemplates Key='Bad' xmlns='http://privavia.com/F2Service/CaseTemplates/schema/2018/02/22'><CaseTemplate Title='X'><Colour/></CaseTemplate></CaseTemplates>")));
        }
    }
}
