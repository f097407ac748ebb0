/*
 * Keeps, for each document template node, the names of the phrases the template uses. It also
 * answers reverse questions: whether a phrase is used anywhere, and by which template nodes.
 * SaveReferences replaces a node's whole set by deleting its rows, then inserting one row for each
 * distinct, non-blank name. The lookups by phrase name read those same rows.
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
    /// One row per phrase name per template node, with an auto-incremented Id.
    /// </summary>
    [Relation("DocumentTemplatePhraseReference")]
    public class DocumentTemplatePhraseReference
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }
        public long DocumentTemplateNodeId { get; set; }
        public string PhraseName { get; set; }
    }

    public class DocumentTemplatePhraseReferenceHandler
    {
        private GenericHandler<DocumentTemplatePhraseReference> handler;
        public EsdhUserInfo CurrentUser { get; }

        public DocumentTemplatePhraseReferenceHandler(EsdhUserInfo currentUser)
        {
            CurrentUser = currentUser;
            handler = new GenericHandler<DocumentTemplatePhraseReference>();
        }

        /// <summary>
        /// True when ExistsWhere with an empty filter reports zero.
        /// </summary>
        public bool IsEmpty()
        {
            return handler.ExistsWhere("") == 0;
        }

        public List<DocumentTemplatePhraseReference> GetReferences(long templateNodeId)
        {
            return handler.Read("DocumentTemplateNodeId = @templateNodeId", new { templateNodeId }, -1, "Id");
        }
        public void SaveReferences(long templateNodeId, IEnumerable<string> phraseNames)
        {
            // Existing rows go first, so passing null or an empty sequence clears the node's
            // phrase references.
            GetReferences(templateNodeId).ForEach(r => handler.Delete(r));
            if (phraseNames != null)
            {
                // Whitespace-only names are dropped, and duplicates that differ only in case are
                // stored once. For example, ["Intro", "intro"] yields one row, "Intro".
                IEnumerable<string> distinctPhraseNames = phraseNames
                    .Where(f => !string.IsNullOrWhiteSpace(f))
                    .Distinct(StringComparer.InvariantCultureIgnoreCase);
                foreach (string field in distinctPhraseNames)
                {
                    handler.Create(new DocumentTemplatePhraseReference()
                    {
                        DocumentTemplateNodeId = templateNodeId,
                        PhraseName = field.Truncate(500, "")
                    });
                }
            }
        }

        public bool IsPhraseInUse(string phraseName)
        {
            // True when at least one reference row carries this phrase name.
            return handler.ExistsWhere("PhraseName = @phraseName", new Dictionary<string, object>() { { "PhraseName", phraseName } }) > 0;
        }

        public List<long> GetTemplateNodeIdsWherePhraseIsUsed(string phraseName)
        {
            // Each node appears once even when it has several matching rows.
            return handler.Read("PhraseName = @phraseName", new { phraseName }, -1, null).Select(r => r.DocumentTemplateNodeId).Distinct().ToList();
        }
    }
}
