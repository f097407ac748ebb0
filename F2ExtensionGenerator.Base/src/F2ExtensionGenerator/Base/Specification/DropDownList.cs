using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using F2ExtensionGenerator.Base.Specification.Properties;

namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// A drop-down list of a field, whose items are the records of a data source; outputs copy
    /// values of the chosen record into other properties.
    /// </summary>
    public class DropDownList : Layouts.Base
    {
        public string InternalId { get; set; }
        public string DataField { get; set; }
        public Expr DataSourceExpression { get; set; }
        public Types.ListType DataSourceType { get; set; }
        public string ItemTitle { get; set; }
        public bool TitleIsMergeText { get; set; }
        public string ItemValue { get; set; }
        public List<Output> Outputs { get; set; }

        /// <summary>
        /// The name of the generated model property that holds the data source's records.
        /// </summary>
        public string DataSourceIdentifier => InternalId + "__DataSource";

        public void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
        {
            info.DropDownLists.Add(this);
        }

        public class Title
        {
            public string TitleString { get; set; }
            public bool IsMergeText { get; set; }
        }

        public class Output
        {
            public string Destination { get; set; }
            public string SourceExpression { get; set; }
            public string SourceName { get; set; }
            public Property DestinationProperty { get; set; }
        }
    }
}
