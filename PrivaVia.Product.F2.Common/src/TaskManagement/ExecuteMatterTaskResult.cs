/*
 * Task execution result for a matter task: it adds the matter list data, the form activation and
 * the document fields that changed. Each changed field is identified by name and optional row id,
 * and it carries a new value and any attached documents.
 */
using System.Xml.Serialization;
using PrivaVia.Database;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ExecuteMatterTaskResult : ExecuteTaskResult
    {
        public List<MatterDynamicListDataDTO>? MatterData { get; set; }
        public ItemActivationType FormActivation { get; set; }

        public List<ChangedDocumentField>? ChangedDocumentFields { get; set; }

        public class ChangedDocumentField
        {
            public string? Name { get; set; }
            public string? Value { get; set; }
            public Guid? RowId { get; set; }
            public List<Document>? Documents { get; set; }

            public ChangedDocumentField()

            {
            }

            /// <summary>
            /// Stores the arguments as given without checking them, so any of them may be null.
            /// </summary>
            public ChangedDocumentField(string? name, string? value, Guid? rowId, List<Document>? documents)
            {
                this.Name = name;
                this.Value = value;
                this.RowId = rowId;
                this.Documents = documents;
            }
        }
    }
}
