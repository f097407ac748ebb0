/*
 * Binds the List element of a self-service task, whose DataSource becomes the task's data source,
 * along with a record title field and per-record buttons.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.Utility.Types;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class SelfServiceTaskListDefinition
    {
        [XmlElement("DataSource")]
        public DataSourceDefinition DataSourceDeserialized { get; set; }

        public FieldRefDefinition RecordTitle { get; set; }

        public DualStateButtonDefinition ExecuteOneButton { get; set; }

        public SingleStateButtonDefinition DeleteOneButton { get; set; }

        /// <summary>
        /// hereItIs is appended to each message: from the task it is " in List in task 'T'", giving
        /// "RecordTitle in List in task 'T'". The data source expression must be based on a search
        /// template.
        /// </summary>
        public void Check(CheckArgs args, string hereItIs)
        {
            FieldRefDefinition.Check(RecordTitle, args, $"RecordTitle{hereItIs}",
                                     ExpressionType.StringType);
            ExecuteOneButton?.Check(args);
            DeleteOneButton?.Check(args);
            args.CheckExprBaseIdentifierIsSearchTemplate(DataSourceDeserialized.Value, $" in DataSource{hereItIs}");
        }
    }
}
