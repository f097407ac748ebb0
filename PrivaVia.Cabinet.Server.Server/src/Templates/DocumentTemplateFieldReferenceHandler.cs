/*
 * Keeps, for each document template node, the set of merge field names the template uses, as rows
 * reached through a generic database handler. SaveReferences replaces a node's whole set: it
 * deletes the existing rows, then inserts one row for each distinct, non-blank name. GetReferences
 * reads them back, and IsEmpty checks whether any rows are stored at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using System.Data;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.Product.F2.Common;


namespace PrivaVia.Cabinet.Server.Server.Templates
{
    /// <summary>
    /// One row per merge field name per template node, with an auto-incremented Id.
    /// </summary>
    [Relation("DocumentTemplateFieldReference")]
    public class DocumentTemplateFieldReference
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }
        public long DocumentTemplateNodeId { get; set; }
        public string MergeFieldName { get; set; }
    }

    public class DocumentTemplateFieldReferenceHandler
    {
        private GenericHandler<DocumentTemplateFieldReference> handler;
        public EsdhUserInfo CurrentUser { get; }

        public DocumentTemplateFieldReferenceHandler(EsdhUserInfo currentUser)
        {
            CurrentUser = currentUser;
            handler = new GenericHandler<DocumentTemplateFieldReference>();
        }

        /// <summary>
        /// True when ExistsWhere with an empty filter reports zero.
        /// </summary>
        public bool IsEmpty()
        {
            return handler.ExistsWhere("") == 0;
        }

        public List<DocumentTemplateFieldReference> GetReferences(long templateNodeId)
        {
            return handler.Read("DocumentTemplateNodeId = @templateNodeId", new { templateNodeId }, -1, "Id");
        }
        public void SaveReferences(long templateNodeId, IEnumerable<string> mergeFieldNames)
        {
            // Existing rows go first, so passing null or an empty sequence clears the node's
            // references.
            GetReferences(templateNodeId).ForEach(r => handler.Delete(r));
            if (mergeFieldNames != null)
            {
                // Blank names are dropped, and names differing only in case collapse to the first
                // one seen. For example, ["Name", "NAME", " "] stores just "Name".
                IEnumerable<string> distinctMergeFieldNames = mergeFieldNames
                    .Where(f => !string.IsNullOrWhiteSpace(f))
                    .Distinct(StringComparer.InvariantCultureIgnoreCase);
                foreach (string field in distinctMergeFieldNames)
                {
                    handler.Create(new DocumentTemplateFieldReference()
                    {
                        DocumentTemplateNodeId = templateNodeId,
                        MergeFieldName = field.Truncate(500, "")
                    });
                }
            }
        }
    }
}
