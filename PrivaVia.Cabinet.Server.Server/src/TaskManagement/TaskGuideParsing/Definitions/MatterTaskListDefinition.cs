/*
 * Binds a matter task's List element: its DataSource element, a per-record title and an
 * execute-one button, and checks them. hereItIs is appended directly to each message, so it starts
 * with a space, as in ' in List in task ...'.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class MatterTaskListDefinition
    {
        [XmlElement("DataSource")]
        public DataSourceDefinition DataSourceDeserialized { get; set; }
        public SingleStateButtonDefinition ExecuteOneButton { get; set; }
        public FieldRefDefinition RecordTitle { get; set; }

        public void Check(CheckArgs args, string hereItIs)
        {
            FieldRefDefinition.Check(RecordTitle, args, "RecordTitle" + hereItIs, PrivaVia.F2.UIRules.Utility.Types.ExpressionType.StringType, true, true);
            ExecuteOneButton?.Check(args);

            args.CheckExprBaseIdentifierIsSearchTemplate(DataSourceDeserialized.Value, " in DataSource" + hereItIs);
        }
        
    }
}
