/*
 * Produces the generated sources for a My Cases extension. Each Create method fills a merge-data
 * object and hands it, with a template name, to the matching base-class method. The basic model
 * lists every identifier-scope property, and the process information embeds the C# built from
 * MyCasesLayout.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.Utility;
using F2ExtensionGenerator.Base.Definitions.MyCases;
using F2ExtensionGenerator.Base.Definitions.MyCases.Layout;
using F2ExtensionGenerator.Base.Specification.Layouts;
using F2ExtensionGenerator.Base.Specification.Properties;

namespace F2ExtensionGenerator.Base.Specification
{
	public class MyCasesExtension : Extension
	{
		public List<CustomQueryDefinition> Queries { get; set; }

		public MyCasesLayoutDefinition MyCasesLayout { get; set; }

		public MyCasesExtension(GeneratorConfiguration configuration, string extensionName)
			: base(configuration, extensionName, null)
		{ }

		public override string CreateBasicExtensionModel()
		{
			var data = new ExtensionModelMergeData();
			return CreateBasicExtensionModel(data, "BasicExtensionModel");
		}

		public override string CreateBasicModel()
		{
			var data = new ModelMergeData
			{
				PropertyDefinitions = CreateBasicModelProperties(IdentifierScope.Properties.Cast<PrivaVia.F2.UIRules.Utility.Property>())
			};

			return CreateBasicModel(data, "MyCasesModel");
		}

		public override string CreateMvcModel()
		{
			var data = new MvcModelMergeData();
			return CreateMvcModel(data, "MyCasesMvcModel");
		}

		public override string CreateMvcProcessInformation()
		{
			var args = new BuildLayoutArgs(this);
			var mergeData = new MvcProcessInformationMergeData
			{
				MyCasesLayout = MyCasesLayout.BuildLayoutConstructor(3, args)
			};

			return CreateMvcProcessInformation(mergeData, "MyCasesMvcProcessInformation");
		}

		private string CreateBasicModelProperties(IEnumerable<PrivaVia.F2.UIRules.Utility.Property> properties)
		{
			var sb = new StringBuilder();
			// The foreach casts each element to the specification Property type, so a scope
			// property of any other type throws InvalidCastException.
			foreach (F2ExtensionGenerator.Base.Specification.Properties.Property prop in properties)
			{
				// Each property yields two lines: its basic form, built with an empty page list
				// and no parent, and its display form for this extension's name.
				sb.AppendLine(prop.CreateBasicProperty(new List<PageInfo>(), null));
				sb.AppendLine(prop.CreateDisplayProperty(ExtensionName));
			}
			return sb.ToString();
		}

		public override void CreateMvcProcessInformationResources()
		{

		}
	}
}
