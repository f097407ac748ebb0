/*
 * Searches active documents by title and returns at most the requested number of matches.
 * SimpleDocumentSearch turns the user's text into a full-text search string and binds it as
 * @SearchText. It then passes a fixed subquery of document ids to the GenericHandler built in the
 * constructor, which reads the matching SimpleDocument rows.
 */
using System.Collections.Generic;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.Cabinet.Server.Server.Documents
{
    /// <summary>
    /// Searches active documents in Cabinet by their title.
    /// </summary>
    internal sealed class DocumentsHandler : NodeBaseHandler
    {
        private Database.Generic.GenericHandler<SimpleDocument> SimpleDocumentHandler { get; }
        /// <summary>
        /// Constructor
        /// </summary>
        public DocumentsHandler() : base()
        {
            SimpleDocumentHandler = new Database.Generic.GenericHandler<SimpleDocument>(this);
        }

        public List<SimpleDocument> SimpleDocumentSearch(string searchtext, int numbersToFetch)
        {
            var dic = new Dictionary<string, object>();
            // Input is cut to 1000 characters before SearchExpression parses it; if the parsed
            // string is empty or whitespace, an empty list is returned without a query.
            searchtext = searchtext.Truncate(1000, "");
            string s = new SearchExpression(searchtext).SearchString;
            if (string.IsNullOrWhiteSpace(s))
                return new List<SimpleDocument>();
            dic["@SearchText"] = s;
            string relation_specific = "Documents.DocumentId in (" + GetDocumentIdWhereSearchTextInTitleColumn() + ")";
            return SimpleDocumentHandler.Read(relation_specific, dic, numbersToFetch);
        }

        private static string GetDocumentIdWhereSearchTextInTitleColumn()
        {
            // Two UNIONed branches cover documents directly under a dossier node and documents
            // under an attached-dossier node beneath one. Both branches require the active dossier
            // version, a dossier node that is not binned, an active and undeleted document of type
            // None whose ContentDisposition is null or lacks 'inline;', and a CONTAINS full-text
            // match on Title.
            return $@"
  -- Active documents under attached dossiers
	SELECT doc.DocumentId
	FROM Documents doc
		JOIN Node docnode ON docnode.id = doc.nodeId
		JOIN Node attachmentnode ON attachmentnode.id = docnode.parentid AND attachmentnode.nodetype = {(int)NodeTypes.AttachedDossier}
		JOIN Node dossiernode ON dossiernode.id = attachmentnode.parentid
		JOIN F2Dossier dossier ON dossier.NodeId = dossiernode.Id
	WHERE dossier.Activeversion = 1
		AND dossierNode.BinnedBy IS NULL
		AND doc.Active = 1
		AND doc.F2DocumentType = {(int)F2DocumentType.None}
		AND docnode.Deleted IS NULL
		AND (doc.ContentDisposition NOT LIKE '%inline;%' OR doc.ContentDisposition IS NULL)
		AND contains(doc.Title, @SearchText)

	UNION
	-- Active documents under dossiers
	SELECT doc.DocumentId
	FROM Documents doc
		JOIN Node docnode ON docnode.id = doc.nodeId
		JOIN Node dossiernode ON dossiernode.id = docnode.parentid
		JOIN F2Dossier dossier ON dossier.NodeId = dossiernode.Id
	WHERE dossier.Activeversion = 1
		AND dossierNode.BinnedBy IS NULL
		AND doc.Active = 1
		AND doc.F2DocumentType = {(int)F2DocumentType.None}
		AND docnode.Deleted IS NULL
		AND (doc.ContentDisposition NOT LIKE '%inline;%' OR doc.ContentDisposition IS NULL)
		AND contains(doc.Title, @SearchText)";
        }
    }
}
