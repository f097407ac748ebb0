/*
 * Resolves document-template folders ("template locations") and template documents held in the
 * Node tree, by building SQL that runs through DBHandler and mapping the rows back into
 * TemplateLocation, FoundTemplateResult and Document objects. Single-location lookups fetch one
 * node row with the GetTemplateNodeSql prefix, wrap it in TemplateNode, and GetTemplateLocation
 * classifies it by walking its ancestors up to a personal or organization folder. Path lookups
 * split a slash-separated path, resolve the first element to the common templates root or a root
 * organization folder, then descend folder by folder to a document title. Searches and tree
 * listings share FetchDocumentsFromRows and ReadTemplateLocations. The common-templates node id
 * and location are cached in static fields after their first successful read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Functional;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.Templates;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// All members are static; the only state is the two lazily filled caches for the common
    /// templates folder. Each method that queries the database creates its own DBHandler for that
    /// call.
    /// </summary>
    public class DocumentTemplateHandler
    {
        /// <summary>
        /// Short alias for the file localizer, used for display labels such as "Standard templates"
        /// and, in GetTemplateIdByExternalId, with a format argument.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Null until CommonTemplatesNodeId first finds the folder; after that the id is reused for
        /// the life of the process.
        /// </summary>
        private static long? _commonTemplatesNodeId;

        /// <summary>
        /// Reads the root "CommonTemplates" folder id on first access. Nothing is cached when the
        /// lookup fails, so every access keeps querying and throwing MissingResourceException until
        /// the folder exists.
        /// </summary>
        private static long CommonTemplatesNodeId
        {
            get
            {
                if (!_commonTemplatesNodeId.HasValue)
                {
                     _commonTemplatesNodeId = GetNodeIdForCommonTemplates();
                    // Checked again after the assignment because GetNodeIdForCommonTemplates
                    // returns null when no matching root node is found.
                    if (!_commonTemplatesNodeId.HasValue)
                        throw new MissingResourceException("Could not find the Common Templates folder");
                }
                return _commonTemplatesNodeId.Value;
            }
        }

        /// <summary>
        /// Built once by CommonTemplatesLocation and then handed out as the same instance to every
        /// caller.
        /// </summary>
        private static TemplateLocation _commonTemplatesLocation = null;

        /// <summary>
        /// Reading this property can throw MissingResourceException through CommonTemplatesNodeId.
        /// The localized label is taken at first access and then kept in the cache.
        /// </summary>
        public static TemplateLocation CommonTemplatesLocation
        {
            get
            {
                if (_commonTemplatesLocation == null)
                    _commonTemplatesLocation = new TemplateLocation {NodeId = CommonTemplatesNodeId, Type = TemplateLocation.LocationType.Standard, FullTemplatePath = _("Standard templates") + "/"};
                return _commonTemplatesLocation;
            }
        }

        /// <summary>
        /// Finds the type 22 folder whose parent is the employee node of uinf.StaffId and
        /// classifies it through GetTemplateLocation. When the user has no such folder the result
        /// table is empty, and Rows[0] throws instead of returning null.
        /// </summary>
        public static TemplateLocation GetPersonalTemplateLocation(UserInfo uinf)
        {
            // GetTemplateNodeSql ends with "FROM [Node]", so the WHERE clause must be appended
            // directly to it; its TOP 1 keeps only one row even when the condition matches several
            // folders.
            string sql = GetTemplateNodeSql + @"
WHERE nodetype = 22 AND parentid = (
  SELECT TOP 1 id
  FROM [Node] JOIN [Employees] ON Employees.nodeId = Node.id
  WHERE staffid = @staffId)";

            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@staffId", uinf.StaffId);
            // Rows[0] throws IndexOutOfRangeException on an empty result.
            DataRow tplRow = dbHandler.SqlQuery(cmd).Tables[0].Rows[0];
            return GetTemplateLocation(new TemplateNode(tplRow), uinf);
        }


        /// <summary>
        /// Returns documents whose parent is the given location node or any non-deleted type 22
        /// node under it (via ChildNodes), whose title, file extension or external id contains the
        /// search text, and that the user can read according to AccessRights. Each hit carries a
        /// display path assembled from its ancestors.
        /// </summary>
        public static List<FoundTemplateResult> SearchForDocumentsUnderTemplateLocation(string searchText, long templateLocationNodeId, UserInfo uinf)
        {
            // PathToDocument joins ancestor names with "/" through FOR XML PATH(''), in ascending
            // position order. Nodes of type 15 contribute the organization docTitle instead of
            // their name. Types 4 and 11 are dropped, as is any node named @templatesKey, unless
            // it is a type 22 folder whose parent is also type 22. A user subfolder called
            // "Templates" therefore stays in the path, while the organization-level "Templates"
            // folder does not.
            const string sql = @"
        SELECT 
          (SELECT Name + '/'
	          FROM (SELECT
		                nodeType,
			            position,
			            ParentId,
			            CASE
			              WHEN nodetype = 15 THEN docTitle
			              ELSE name
			            END AS Name
			          FROM PathToElement(Node.Id)
			          JOIN Node on nodeId=Node.id
			          LEFT JOIN Organization on organizationFolderNode=nodeid) t
	          WHERE nodetype <> 4
			        AND (name <> @templatesKey OR (nodetype = 22 AND (SELECT nodeType FROM node parent WHERE t.ParentId = parent.Id) = 22))
				      AND nodetype <> 11
	          GROUP BY Name, position
	          ORDER BY position ASC
	          FOR XML PATH('')) AS PathToDocument,
          * FROM documents 
          JOIN node ON documents.NodeId=node.id 
        WHERE
          node.parentid IN 
            (SELECT ch.id FROM ChildNodes(@nodeId) ch 
              JOIN node ON node.id=ch.id 
                AND nodetype=22
                AND deleted IS NULL UNION SELECT @nodeId)
          AND (Title like @searchText OR FileExtension like @searchText OR ExternalId like @searchText)
          AND EXISTS 
            (SELECT 1 FROM AccessRights(node.id, @staffId) 
             WHERE 
               [read] = 1)";

            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@staffId", uinf.StaffId);
            cmd.Parameters.AddWithValue("@nodeId", templateLocationNodeId);
            // The text is wrapped in % for a substring match, so "offer" becomes "%offer%". Any %
            // or _ typed by the user still acts as a LIKE wildcard.
            cmd.Parameters.AddWithValue("@searchText", "%" + searchText + "%");
            // Same folder name that FindFirstTemplateFolder looks for under organization folders,
            // so that folder is left out of displayed paths.
            cmd.Parameters.AddWithValue("@templatesKey", "Templates");
            DataSet ds = dbHandler.SqlQuery(cmd);

            return FetchDocumentsFromRows(ds.Tables[0].Rows);
        }

        /// <summary>
        /// Same result shape and path building as SearchForDocumentsUnderTemplateLocation, but the
        /// parent may be any type 22 node in the whole tree rather than one subtree. Read access is
        /// still checked per document.
        /// </summary>
        public static List<FoundTemplateResult> SearchAmongstAllDocumentTemplatesWithAccessCheck(string searchText, UserInfo uinf)
        {
            const string sql = @"
        SELECT
          (SELECT Name + '/'
	          FROM (SELECT
		                nodeType,
			            position,
			            ParentId,
			            CASE
			              WHEN nodetype = 15 THEN docTitle
			              ELSE name
			            END AS Name
			          FROM PathToElement(Node.Id)
			          JOIN Node on nodeId=Node.id
			          LEFT JOIN Organization on organizationFolderNode=nodeid) t
	          WHERE nodetype <> 4
			        AND (name <> @templatesKey OR (nodetype = 22 AND (SELECT nodeType FROM node parent WHERE t.ParentId = parent.Id) = 22))
				      AND nodetype <> 11
	          GROUP BY Name, position
	          ORDER BY position ASC
	          FOR XML PATH('')) AS PathToDocument,
          * FROM documents
          JOIN node ON documents.NodeId=node.id
        WHERE
          node.parentid IN
            (SELECT id FROM node 
             WHERE
               nodetype=22)
          AND (Title like @searchText OR FileExtension like @searchText OR ExternalId like @searchText)
          AND EXISTS 
            (SELECT 1 FROM AccessRights(node.id, @staffId)
             WHERE 
               [read] = 1)";

            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@staffId", uinf.StaffId);
            cmd.Parameters.AddWithValue("@searchText", "%" + searchText + "%");
            cmd.Parameters.AddWithValue("@templatesKey", "Templates");
            DataSet ds = dbHandler.SqlQuery(cmd);

            return FetchDocumentsFromRows(ds.Tables[0].Rows);


        }

        /// <summary>
        /// Uses the organization the user is logged into. OrganizationId.Value throws
        /// InvalidOperationException when the user has none.
        /// </summary>
        public static TemplateLocation GetOrganizationTemplateLocation(UserInfo uinf)
        {
            return GetOrganizationTemplateLocation(uinf, uinf.OrganizationId.Value);
        }

        /// <summary>
        /// Uses the same lookup as the organization case, keyed by the authority id.
        /// AuthorityId.Value throws when it is null.
        /// </summary>
        public static TemplateLocation GetAuthorityTemplateLocation(UserInfo uinf)
        {
            return GetOrganizationTemplateLocation(uinf, uinf.AuthorityId.Value);
        }

        /// <summary>
        /// Picks a parentless type 22 node. GetTemplateLocation then recognises it as the standard
        /// root and labels it "Standard templates".
        /// </summary>
        public static TemplateLocation GetStandardTemplateLocation(UserInfo uinf)
        {
            string sql = GetTemplateNodeSql + "WHERE parentid is null AND nodetype = 22";

            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(sql);
            DataRow tplRow = dbHandler.SqlQuery(cmd).Tables[0].Rows[0];
            return GetTemplateLocation(new TemplateNode(tplRow), uinf);
        }

        /// <summary>
        /// Each row must carry both the document columns read by
        /// DocHandler.GetBaseDocumentFromDataRow and the PathToDocument column built by the search
        /// queries.
        /// </summary>
        private static List<FoundTemplateResult> FetchDocumentsFromRows(DataRowCollection rows)
        {
            var list = new List<FoundTemplateResult>();
            foreach (DataRow tableRow in rows)
            {
                var docRes = new FoundTemplateResult();

                docRes.Document = DocHandler.GetBaseDocumentFromDataRow(tableRow);
                // A DBNull path becomes null, which FixPathToDocument passes through unchanged.
                docRes.PathToTemplate = FixPathToDocument(tableRow["PathToDocument"] == DBNull.Value ? null : (string)tableRow["PathToDocument"]);

                list.Add(docRes);
            }
            return list;
        }

        /// <summary>
        /// Replaces the raw root-folder names at the start of a search path with localized labels.
        /// For example, "CommonTemplates/Letters/" becomes "Standard templates/Letters/". Paths
        /// with neither prefix are returned as they are.
        /// </summary>
        private static string FixPathToDocument(string pathToDocument)
        {
            if (pathToDocument.IsNull())
                return null;
            // Matches the name GetNodeIdForCommonTemplates looks up for the standard root folder.
            string standardTemplates = "CommonTemplates/";
            if (pathToDocument.StartsWith(standardTemplates))
                return pathToDocument.Replace(standardTemplates, _("Standard templates") + "/");

            // The raw name of the personal root folder, which is shown as "Personal templates".
            string personal = "Personlige mapper/";
            if (pathToDocument.StartsWith(personal))
                return pathToDocument.Replace(personal, _("Personal templates") + "/");

            return pathToDocument;
        }

        /// <summary>
        /// Comparison delegate for List.Sort. A null location or a location without Position sorts
        /// before any positioned one, and two unpositioned ones compare equal. For example,
        /// positions (null, 3) give -1 and (3, 1) give 1.
        /// </summary>
        private static int CompareLocationsByPosition(TemplateLocation loc1, TemplateLocation loc2)
        {
            if (loc1 == null || !loc1.Position.HasValue)
            {
                if (loc2 == null || !loc2.Position.HasValue)
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (loc2 == null || !loc2.Position.HasValue)
                    return 1;
                else
                    return loc1.Position.Value.CompareTo(loc2.Position.Value);
            }
        }

        /// <summary>
        /// Maps rows that carry the column set produced by the location queries in this class
        /// (Type, nodeId, organizationId, organizationTitle, organizationType,
        /// organizationTypeDisplayString, HasChildren, isSubFolder, HasSubFolders, position,
        /// active) into TemplateLocation objects. A missing column makes the row indexer throw.
        /// </summary>
        private static List<TemplateLocation> ReadTemplateLocations(DataTable dt, string baseLocationPath, bool resolvePositionsRecursive, UserInfo uinf)
        {
            // Capacity is set to the row count because exactly one location is added per row.
            var locations = new List<TemplateLocation>(dt.Rows.Count);
            foreach (DataRow tableRow in dt.Rows)
            {
                // The integer Type column is turned into the enum with Enum.ToObject. Allowed
                // costs one AccessHandler write check per row. FullTemplatePath appends
                // organizationTitle and "/" to the base path; a DBNull title concatenates as an
                // empty string.
                var line = new TemplateLocation
                {
                    Type = (TemplateLocation.LocationType)Enum.ToObject(typeof(TemplateLocation.LocationType), (int)tableRow["Type"]),
                    NodeId = (long)tableRow["nodeId"],
                    OrganizationId = (tableRow["organizationId"] != DBNull.Value) ? (int?)tableRow["organizationId"] : null,
                    OrganizationTitle = tableRow["organizationTitle"] == DBNull.Value ? null : (string)tableRow["organizationTitle"],
                    OrganizationType = tableRow["organizationType"] == DBNull.Value ? null : (string)tableRow["organizationType"],
                    OrganizationTypeDisplayString = tableRow["organizationTypeDisplayString"] == DBNull.Value ? null : (string)tableRow["organizationTypeDisplayString"],
                    HasChildren = (bool)tableRow["HasChildren"],
                    IsSubFolder = (bool)tableRow["isSubFolder"],
                    HasSubFolders = (bool)tableRow["HasSubFolders"],
                    Position = (tableRow["position"] != DBNull.Value) ? (int?)tableRow["position"] : null,
                    FullTemplatePath = baseLocationPath + tableRow["organizationTitle"] + "/",
                    Allowed = AccessHandler.AccessRightWrite((long)tableRow["nodeId"], uinf),
                    Active = (bool)tableRow["active"]
                };
                locations.Add(line);
            }

            // Only GetTemplateLocationsTree asks for this. Positioned rows come from the
            // organization chain, and each gets the cumulative path of all positioned titles up to
            // itself. For example, positions 1 "Top" and 2 "Dept" give "Top/" and "Top/Dept/".
            // Rows without a position keep the base-path value set above.
            if (resolvePositionsRecursive)
            {
                // Unpositioned rows are filtered out first, so the comparator's null branches
                // never decide the order here. Sorting a separate list leaves the returned list in
                // query order, while the shared objects still receive the new paths.
                var withPositions = locations.Where(l => l.Position.HasValue).ToList();
                withPositions.Sort(CompareLocationsByPosition);

                var path = "";
                foreach (TemplateLocation loc in withPositions)
                {
                    path += loc.OrganizationTitle + "/";
                    loc.FullTemplatePath = path;
                }


            }
            return locations;
        }

        /// <summary>
        /// Collects the documents, ordered by title, directly inside every folder returned by
        /// GetTemplateLocationsTree for the organization chain. The standard folder is excluded
        /// because includeStandard is false, but the personal folder is included. Results are
        /// concatenated in the tree's order.
        /// </summary>
        public static List<Document> GetF2TemplateDocuments(UserInfo uinf, int organizationId)
        {
            var l = new List<Document>();
            List<TemplateLocation> tempLoc = GetTemplateLocationsTree(organizationId, false, uinf);
            foreach (var item in tempLoc)
            {
                l.AddRange(DocHandler.GetChildrenDocuments(item.NodeId, false, false, "title", uinf));
            }
            return l;

        }

        /// <summary>
        /// Lists only documents directly in the given folder; its subfolders are not searched.
        /// </summary>
        public static Document[] GetPrivateF2TemplateDocuments(UserInfo uinf, TemplateLocation location)
        {
            return DocHandler.GetChildrenDocuments(location.NodeId, false, false, "title", uinf);
        }

        /// <summary>
        /// Queries the folder id directly instead of using the cached CommonTemplatesNodeId, so a
        /// missing common folder yields an empty array instead of MissingResourceException.
        /// </summary>
        public static Document[] GetBlankTemplates(UserInfo uinf)
        {
            long? templateNodeId = GetNodeIdForCommonTemplates();

            if (!templateNodeId.HasValue)
                return new Document[0];
            else
                return DocHandler.GetChildrenDocuments(templateNodeId.Value, false, false, uinf);
                
        }

        /// <summary>
        /// Looks for a parentless node of the template-folder type named "CommonTemplates". A null
        /// result means "not found" to both callers.
        /// </summary>
        private static long? GetNodeIdForCommonTemplates()
        {
            const string sql = "select id from Node where Nodetype = @param1 and ParentId is null and [Name] = 'CommonTemplates'";
            // The enum is cast to int so the parameter is sent as its numeric value.
            var id = new DBHandler().ExecuteScalarWithTypeCheck<long>(sql, (int)NodeTypes.EsdhTemplateFolder);
            return id;
        }


        /// <summary>
        /// Searches for templates with the given name, this is a full path search from the root of the templates folders, f.eks: Standard/Tilbudskriver 
        /// <remarks> By default, when not inside an organization from the UI, these templates have the name "Standard eSDH" but is only going 
        /// to be listed as "Standard"</remarks> 
        /// </summary>
        /// <param name="templateName"></param>
        /// <param name="uinf"></param>
        /// <returns>Document that is not readonly</returns>
        public static Document FindTemplateByFullPath(string templateName, UserInfo uinf)
        {
            // Null when any folder in the path or the final title cannot be resolved.
            long? templateId = GetTemplateIdByFullPath(templateName);
            if (!templateId.HasValue)
                return null;

            // Reads the full document for the resolved node id.
            return DocHandler.GetDocumentInfo(templateId.Value, -1, uinf, false);
        }

        /// <summary>
        /// Checks whether a template exists with the given full path from the root of the templates folders, f.eks: Standard/Tilbudskriver 
        /// </summary>
        /// <param name="templatePath"></param>
        /// <param name="uinf"></param>
        /// <returns>True if the template exists</returns>
        public static bool TemplateByFullPathExists(string templatePath, UserInfo uinf)
        {
            return GetTemplateIdByFullPath(templatePath).HasValue;
        }

        /// <summary>
        /// Accepts either an external id or a full template path; see GetTemplateIdByKey for the
        /// lookup order.
        /// </summary>
        public static Document FindTemplateByKey(string key, UserInfo uinf)
        {
            long? templateId = GetTemplateIdByKey(key);
            if (!templateId.HasValue)
                return null;

            return DocHandler.GetDocumentInfo(templateId.Value, -1, uinf, false);
        }

        public static bool TemplateByKeyExists(string key)
        {
            return GetTemplateIdByKey(key).HasValue;
        }


        /// <summary>
        /// The external id is tried first and the full path only if no template has that id. For
        /// example, the key "Standard/Letters/Offer" usually misses as an external id and is then
        /// resolved as a path. A key with no "/" that misses gives null from the path lookup, but
        /// an empty or null key makes it throw. A duplicated external id throws ValidationException
        /// before the path is tried.
        /// </summary>
        public static long? GetTemplateIdByKey(string key)
        {
            long? retVal = GetTemplateIdByExternalId(key);
            return retVal.HasValue ? retVal : GetTemplateIdByFullPath(key);
        }

        public static long? GetTemplateIdByExternalId(string externalId)
        {
            // Only active, non-deleted documents whose direct parent is a template folder count.
            // The folder type is concatenated into the SQL as a number, while the external id
            // stays a bound parameter.
            DBHandler connection = new DBHandler();
            string sql = @"
SELECT nodeid id from 
Documents doc
JOIN node n on id=nodeid
WHERE Active = 1 AND ExternalId = @id AND n.deleted IS NULL AND (SELECT nodeType FROM node WHERE id=n.parentid) = " + (int)NodeTypes.EsdhTemplateFolder;

            // Parameter("id", ...) binds the @id placeholder, and every matching node id is read
            // so that duplicates can be detected.
            List<long> ids = connection.Command(sql)
                                       .Parameter("id", externalId)
                                       .Read(row => (long)row["id"]).ToList();
            // More than one active template with the same external id is rejected rather than
            // resolved to an arbitrary one.
            if (ids.Count > 1)
                throw new ValidationException(_("Multiple templates found with external ID '{0}'", externalId));
            else if (ids.Count == 0)
                return null;

            return ids[0];
        }


        /// <summary>
        /// The last element is the document title and the rest is the folder path. For example,
        /// "Standard/Letters/Offer" resolves the folders ["Standard", "Letters"] and then the title
        /// "Offer" inside the last folder.
        /// </summary>
        public static long? GetTemplateIdByFullPath(string templatePath)
        {
            // CuttingEdge.Conditions throws ArgumentNullException for null and ArgumentException
            // for an empty string.
            Condition.Requires(templatePath, "templatePath").IsNotNullOrEmpty();
            string[] elements = templatePath.Split('/');
            // A path without "/" has no folder part, so it is reported as not found instead of
            // throwing.
            if (elements.Length < 2)
                return null;

            // Always at least one element here, which satisfies the IsNotEmpty precondition of
            // GetTemplateFolderIdByPath.
            string[] foldersPath = elements.Take(elements.Length - 1).ToArray();
            string templateName = elements.Last();

            long? parentIdForDoc = GetTemplateFolderIdByPath(foldersPath);
            if (!parentIdForDoc.HasValue)
                return null;

            // A trailing "/" makes the title element empty, and that title is then looked up
            // as-is.
            long? templateId = GetTemplateId(elements[elements.Length - 1], parentIdForDoc.Value);

            return templateId;
        }

        /// <summary>
        /// Matches only non-deleted, parentless organization folders with exactly this name.
        /// </summary>
        public static long? GetRootOrganizationFolderId(string orgName)
        {
            const string query = "SELECT id FROM Node WHERE name = @param1 AND parentid is NULL AND deleted is null AND nodetype = @param2";
            var folderId = new DBHandler().ExecuteScalarWithTypeCheck<long>(query, orgName, (int)NodeTypes.EsdhOrganizationFolder);
            return folderId;
        }

        /// <summary>
        /// Starting at path[pathIndex], steps down through child organization folders for as long
        /// as the names match, advancing pathIndex through the ref parameter. It then returns the
        /// "Templates" template folder under the deepest organization folder reached. For example,
        /// with ["Org", "Dept", "Memo"] and start index 1: "Dept" matches as an organization folder
        /// and the index becomes 2, "Memo" does not, so Templates under Dept is returned and the
        /// caller resolves "Memo" as a template folder from index 2.
        /// </summary>
        private static long? FindFirstTemplateFolder(long folderId, string[] path, ref int pathIndex)
        {
            long? id = null;
            while (pathIndex < path.Length)
            {
                string folderName = path[pathIndex];
                id = GetOrganizationFolderId(folderName, folderId);
                if (!id.HasValue)
                    break;
                pathIndex++;
                folderId = id.Value;
            }

            // Null when the deepest organization folder reached has no non-deleted "Templates"
            // child of the template-folder type.
            id = GetTemplateFolderId("Templates", folderId);

            return id;
        }

        /// <summary>
        /// Same query as GetTemplateFolderId; only the required node type differs.
        /// </summary>
        public static long? GetOrganizationFolderId(string name, long parentId)
        {
            const string query = "SELECT id FROM Node WHERE name = @param1 and parentid = @param2 AND deleted is null AND nodetype = @param3";
            var folderId = new DBHandler().ExecuteScalarWithTypeCheck<long>(query, name, parentId, (int)NodeTypes.EsdhOrganizationFolder);
            return folderId;
        }

        /// <summary>
        /// Resolves one named, non-deleted child of the template-folder type under parentId.
        /// </summary>
        public static long? GetTemplateFolderId(string name, long parentId)
        {
            const string query = "SELECT id FROM Node WHERE name = @param1 and parentid = @param2 AND deleted is null AND nodetype = @param3";
            var folderId = new DBHandler().ExecuteScalarWithTypeCheck<long>(query, name, parentId, (int)NodeTypes.EsdhTemplateFolder);
            return folderId;
        }

        /// <summary>
        /// The first element is either the literal "Standard", which maps to the common templates
        /// root, or the name of a root organization folder. Further elements are organization
        /// folders followed by template folders. Returns null as soon as any step fails.
        /// </summary>
        private static long? GetTemplateFolderIdByPath(string[] folderPathElements)
        {
            Condition.Requires(folderPathElements, "folderPathElements").IsNotEmpty();
            long? currentId = null;

            // Index 0 is consumed by the root choice; in the organization branch
            // FindFirstTemplateFolder may advance the index further.
            int startIndex = 1;

            // The comparison is exact and case-sensitive. Taking the Standard branch can throw
            // MissingResourceException when the common folder is absent.
            if (folderPathElements[0] == "Standard")
            {
                currentId = CommonTemplatesNodeId;
            }
            else
            {
                long? orgRootFolderId = GetRootOrganizationFolderId(folderPathElements[0]);
                if (!orgRootFolderId.HasValue)
                    return null;

                currentId = FindFirstTemplateFolder(orgRootFolderId.Value, folderPathElements, ref startIndex);

                if (!currentId.HasValue)
                    return null;
            }

            // Every remaining element must be a template folder directly below the previous one.
            for (int i = startIndex; i < folderPathElements.Length; i++)
            {
                currentId = GetTemplateFolderId(folderPathElements[i], currentId.Value);
                if (!currentId.HasValue)
                    return null;
            }

            return currentId.Value;

        }

        /// <summary>
        /// Returns the nodeId of a folder
        /// </summary>
        /// <remarks>
        /// The uinf parameter is currently not used, no checking is done to see if UserInfo has access to the returned folder
        /// </remarks>
        /// <param name="folderPath">f.eks: Standard or Example Municipality/Arbejdspapirer/Møde/Notat</param>
        /// <param name="uinf">The user info</param>
        /// <returns></returns>
        public static long? GetTemplateFolderIdByPath(string folderPath, UserInfo uinf)
        {
            Condition.Requires(folderPath, "folderPath").IsNotNullOrEmpty();
            Condition.Requires(uinf, "uinf").IsNotNull();

            // Splitting never yields an empty array, so the private overload's IsNotEmpty check
            // holds.
            string[] elements = folderPath.Split('/');
            return GetTemplateFolderIdByPath(elements);

        }

        /// <summary>
        /// Matches an active, non-deleted document by exact title inside one folder.
        /// </summary>
        private static long? GetTemplateId(string templateName, long parentId)
        {
            const string query = "SELECT id FROM Node JOIN Documents ON Node.id = Documents.NodeId WHERE title = @param1 and parentid = @param2 AND Node.deleted is null AND Active = 1";
            var templateId = new DBHandler().ExecuteScalarWithTypeCheck<long>(query, templateName, parentId);
            return templateId;
        }

        /// <summary>
        /// Exact, case-sensitive title match; null when nothing matches.
        /// </summary>
        private static Document SelectTemplate(IEnumerable<Document> documents, string documentName)
        {
            return documents.Where(d => d.Title == documentName).FirstOrDefault();
        }

        /// <summary>
        /// Exact, case-sensitive match on OrganizationTitle; null when nothing matches.
        /// </summary>
        private static TemplateLocation SelectLocation(IEnumerable<TemplateLocation> locations, string locationName)
        {
            return locations.Where(l => l.OrganizationTitle == locationName).FirstOrDefault();
        }

        /// <summary>
        /// Finds the type 22 folder directly below the organization folder node recorded in
        /// OrganizationDetails for the id. Rows[0] throws when no such folder exists.
        /// </summary>
        private static TemplateLocation GetOrganizationTemplateLocation(UserInfo uinf, int organizationId)
        {
            string sql = GetTemplateNodeSql + @"
WHERE nodetype = 22 AND parentid = (
  SELECT TOP 1 organizationFolderNode
  FROM [OrganizationDetails]
  WHERE organizationId = @organizationId)";

            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@organizationId", organizationId);
            DataRow tplRow = dbHandler.SqlQuery(cmd).Tables[0].Rows[0];
            return GetTemplateLocation(new TemplateNode(tplRow), uinf);
        }


        /// <summary>
        /// Classifies a template folder node by its position in the tree. A parentless template
        /// folder is Standard. A folder under a personal folder is Personal. A folder under an
        /// organization folder takes a type derived from that organization's flags, and any other
        /// ancestry gives null. IsSubFolder is true when the folder sits under another template
        /// folder, and in that case it keeps its own name as OrganizationTitle.
        /// </summary>
        private static TemplateLocation GetTemplateLocation(TemplateNode node, UserInfo uinf)
        {
            // Fills the node-level fields. Type is then set on every path below that does not
            // return null.
            TemplateLocation base_ = ConvertToTemplateLocation(node, uinf);

            // The standard root is identified without any ancestor query.
            if (node.NodeType == NodeTypes.EsdhTemplateFolder && !node.ParentId.HasValue)
            {
                base_.Type = TemplateLocation.LocationType.Standard;
                base_.OrganizationTitle = _("Standard templates");
                return base_;
            }

            // Lists the ancestors returned by PathToElement for the parent in descending position
            // order; the FirstOrDefault below depends on that order.
            string getAncestorsSql = @"
SELECT * 
FROM [PathToElement](@parentId) JOIN [Node] ON Node.id = nodeId
ORDER BY position DESC";


            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(getAncestorsSql);
            cmd.Parameters.AddWithValue("@parentId", node.ParentId);
            DataTable nodeParents = dbHandler.SqlQuery(cmd).Tables[0];

            var nodes = new List<TemplateNode>();
            foreach (DataRow parentRow in nodeParents.Rows)
            {
                nodes.Add(new TemplateNode(parentRow));
            }

            // Any template-folder ancestor means this folder is nested inside another template
            // folder.
            base_.IsSubFolder = nodes.Any(n => n.NodeType == NodeTypes.EsdhTemplateFolder);
            // The first ancestor in the query order that is not a template folder decides between
            // personal, organization and unsupported placements.
            var ancestorOfRelevantType = nodes.FirstOrDefault(n => n.NodeType != NodeTypes.EsdhTemplateFolder);

            // If ancestorOfRelevantType is null, the later branches dereference it. Reaching them
            // needs one of these conditions to hold.
            if (ancestorOfRelevantType == null && nodes[0].NodeType == NodeTypes.EsdhTemplateFolder && !nodes[0].ParentId.HasValue)
            {
                base_.Type = TemplateLocation.LocationType.Standard;
                return base_;
            }
            else if (ancestorOfRelevantType.NodeType == NodeTypes.PersonalTopFolder || ancestorOfRelevantType.NodeType == NodeTypes.PersonalFolder)
            {
                // A top-level personal folder gets the localized "Personal templates" label, while
                // a personal subfolder keeps its own name.
                if (!base_.IsSubFolder)
                    base_.OrganizationTitle = _("Personal templates");
                base_.Type = TemplateLocation.LocationType.Personal;
                return base_;
            }
            else if (ancestorOfRelevantType.NodeType != NodeTypes.EsdhOrganizationFolder && ancestorOfRelevantType.NodeType != NodeTypes.PersonalTopFolder)
                return null;

            // Reads the flags of the organization that owns the ancestor folder. Rows[0] throws
            // when no Organization row points at that node.
            string orgSql = @"
SELECT TOP 1 organizationId, docTitle, isTopOrganizationType, isOperational, isPrivate, isAuthority
FROM [Organization] JOIN [OrganizationType] ON name = organizationType
WHERE organizationFolderNode = @nodeId";

            cmd = dbHandler.BuildCommand(orgSql);
            cmd.Parameters.AddWithValue("@nodeId", ancestorOfRelevantType.Id);
            DataTable orgRows = dbHandler.SqlQuery(cmd).Tables[0];
            DataRow row = orgRows.Rows[0];

            // docTitle and the four flags are cast directly, so a DBNull in any of them throws
            // InvalidCastException; only organizationId may be null.
            var orgData = new
            {
                OrganizationId = (row["organizationId"] != DBNull.Value) ? (int?)row["organizationId"] : null,
                Title = (string)row["docTitle"],
                IsTopOrganizationType = (bool)row["isTopOrganizationType"],
                IsOperational = (bool)row["isOperational"],
                IsPrivate     = (bool)row["isPrivate"],
                IsAuthority = (bool)row["isAuthority"]
            };

            base_.OrganizationId = orgData.OrganizationId;
            // Subfolders keep their own node name; only the organization's own template folder
            // shows the organization title.
            if (!base_.IsSubFolder)
                base_.OrganizationTitle = orgData.Title;
            // The checks run in this order, and the first match wins. For example, isAuthority=1
            // with isOperational=0 and neither of the other flags falls through to Organization.
            // The SQL CASE in GetTemplateSubLocations and GetTemplateLocations lists the same
            // conditions in the same order.
            if (orgData.IsTopOrganizationType && !orgData.IsOperational)
                base_.Type = TemplateLocation.LocationType.IsTopAuthority;
            else if (orgData.IsPrivate && !orgData.IsOperational)
                base_.Type = TemplateLocation.LocationType.Personal;
            else if (orgData.IsAuthority && orgData.IsOperational)
                base_.Type = TemplateLocation.LocationType.Authority;
            else if (orgData.IsOperational)
                base_.Type = TemplateLocation.LocationType.Operational;
            else
                base_.Type = TemplateLocation.LocationType.Organization;

            return base_;
        }

        /// <summary>
        /// Builds one of three queries. With no parent it lists the top-organization template
        /// folders (excluding team organizations), the standard root and the user's personal
        /// folder. With a parent that has an organization id it lists the template folders of child
        /// organizations together with the parent's own template subfolders. With a parent without
        /// an organization id it lists only the subfolders. Subfolder rows inherit the parent's
        /// Type and are marked isSubFolder.
        /// </summary>
        public static List<TemplateLocation> GetTemplateSubLocations(TemplateLocation parentLocation, string parentLocationTemplatePath, UserInfo uinf)
        {
            string sql = "";

            // The organization part of the query is needed only for the root level and for
            // organization parents.
            if (parentLocation == null || parentLocation?.OrganizationId != null)
            {
                 sql = @"SELECT Node.id nodeId, organizationId, organizationType, orgType.Title as organizationTypeDisplayString, docTitle AS organizationTitle, NULL AS position, 
                              CASE WHEN isTopOrganizationType = 1 and isOperational = 0
                                     THEN 5 
                                   WHEN  isPrivate = 1 and isOperational = 0
                                     THEN 3
                                   WHEN  isAuthority = 1 and isOperational = 1
                                     THEN 4
                                   WHEN  isOperational = 1
                                     THEN 6
                                     ELSE 2 END AS Type,
                            CAST( 0 as BIT) as isSubFolder,
                            CAST ( 
                                CASE WHEN EXISTS (SELECT 1 FROM Node subNode WHERE subNode.parentId = node.Id) 
                                       OR EXISTS (SELECT 1 FROM organization ChildOrganization 
                                                    where ChildOrganization.OrganizationParentOrgId=Organization.OrganizationId)
                                     THEN 1 ELSE 0 END AS BIT) AS HasChildren,
                            CAST ( 
                                CASE WHEN EXISTS (SELECT 1 FROM Node subNode WHERE subNode.parentId = node.Id and subNode.nodetype = @nodeType and subNode.deleted is null) 
                                       OR EXISTS (SELECT 1 FROM organization ChildOrganization 
                                                    where ChildOrganization.OrganizationParentOrgId=Organization.OrganizationId)
                                     THEN 1 ELSE 0 END AS BIT) AS HasSubFolders,
                            CAST(CASE WHEN deleted IS NULL
                                 THEN 1
                                 ELSE 0 END AS Bit) AS active
                       FROM Node
                       JOIN organization ON organization.organizationfoldernode = node.parentid
                       JOIN organizationType orgType on organizationType = orgType.Name
                       WHERE nodetype = @nodeType AND organization.organizationType != 'team'";
            }
            // Appended directly after the organization select, so at the root level only
            // organizations whose id equals their top-organization id are kept, and the standard
            // and personal rows are UNIONed on.
            if (parentLocation == null)
                sql += @"AND  (organizationId=organizationTopOrgId )
                  
                   UNION

                   SELECT Node.id AS nodeId, NULL AS organizationId, NULL as organizationType, '''' as organizationTypeDisplayString, @standardTemplatesTitle AS organizationTitle, NULL AS position, 1 AS Type, CAST( 0 as BIT) as isSubFolder, CAST(0 AS BIT) AS HasChildren,
                            CAST ( 
                                CASE WHEN EXISTS (SELECT 1 FROM Node subNode WHERE subNode.parentId = node.Id and subNode.nodetype = @nodeType  and subNode.deleted is null) 
                                     THEN 1 ELSE 0 END AS BIT) AS HasSubFolders,
                            CAST(CASE WHEN deleted IS NULL
                                 THEN 1
                                 ELSE 0 END AS Bit) AS active
                   FROM Node
                   WHERE parentid is null
                   AND nodetype = @nodeType

                   UNION

                   SELECT Node.id AS nodeId, NULL AS organizationId, NULL as organizationType, '''' as organizationTypeDisplayString, @personalTemplatesTitle AS organizationTitle, NULL AS position, 3 AS Type, CAST( 0 as BIT) isSubFolder, CAST(0 AS BIT) AS HasChildren,
                            CAST ( 
                                CASE WHEN EXISTS (SELECT 1 FROM Node subNode WHERE subNode.parentId = node.Id and subNode.nodetype = @nodeType and subNode.deleted is null) 
                                     THEN 1 ELSE 0 END AS BIT) AS HasSubFolders,
                            CAST(CASE WHEN deleted IS NULL
                                 THEN 1
                                 ELSE 0 END AS Bit) AS active
                   FROM Node
                   WHERE parentid = 
                   (SELECT nodeid FROM Employees WHERE staffid = @staffId) 
                   AND nodetype = @nodeType";
            else
            {
                // The child-organization filter is appended, and the UNION joins it to the
                // subfolder select. Without an organization id, sql is still empty here and the
                // subfolder select stands alone.
                if (parentLocation.OrganizationId != null)
                sql +=
                    @"AND organizationParentOrgId = @orgId
                  UNION
                  ";
                // Subfolders are listed by node name, restricted to non-deleted template folders
                // directly under the parent node.
                sql +=
                    @"SELECT Node.id AS nodeId, NULL AS organizationId, NULL as organizationType, '''' as organizationTypeDisplayString, Name AS organizationTitle, NULL AS position, @ParentLocationType as type, CAST( 1 as BIT) as isSubFolder, 
                            CAST ( 
                                CASE WHEN EXISTS (SELECT 1 FROM Node subNode WHERE subNode.parentId = node.Id) 
                                     THEN 1 ELSE 0 END AS BIT) AS HasChildren,
                            CAST ( 
                                CASE WHEN EXISTS (SELECT 1 FROM Node subNode WHERE subNode.parentId = node.Id AND subNode.nodetype = @nodeType and subNode.deleted is null) 
                                     THEN 1 ELSE 0 END AS BIT) AS HasSubFolders,
                            CAST(CASE WHEN deleted IS NULL
                                 THEN 1
                                 ELSE 0 END AS Bit) AS active
                   FROM Node
                   WHERE parentid = @ParentNodeId
                   AND nodetype = @nodeType AND Deleted is NULL";
            }


            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(sql);
            // Only the parameters used by the chosen query shape are added; @nodeType is used by
            // every shape.
            if (parentLocation != null)
            {
                if (parentLocation.OrganizationId != null)
                    cmd.Parameters.AddWithValue("@orgId", parentLocation.OrganizationId);
                cmd.Parameters.AddWithValue("@ParentNodeId", parentLocation.NodeId);
                cmd.Parameters.AddWithValue("@ParentLocationType", parentLocation.Type);
            }
            else
            {
                cmd.Parameters.AddWithValue("@staffId", uinf.StaffId);
                cmd.Parameters.AddWithValue("@standardTemplatesTitle", _("Standard templates"));
                cmd.Parameters.AddWithValue("@personalTemplatesTitle", _("Personal templates"));
            }
            cmd.Parameters.AddWithValue("@nodeType", (int)NodeTypes.EsdhTemplateFolder);

            DataTable dt = dbHandler.SqlQuery(cmd).Tables[0];
           
            // All positions are NULL in these queries, so no recursive path resolution is asked
            // for and every row gets parentLocationTemplatePath + title + "/".
            return ReadTemplateLocations(dt, parentLocationTemplatePath, false, uinf);
        }

        /// <summary>
        /// Node-id overload of the classification above. Rows[0] throws when no node has this id.
        /// </summary>
        public static TemplateLocation GetTemplateLocation(long nodeId, EsdhUserInfo uinf)
        {
            string sql = GetTemplateNodeSql + @"WHERE id = @nodeId";

            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@nodeId", nodeId);
            DataRow tplRow = dbHandler.SqlQuery(cmd).Tables[0].Rows[0];
            return GetTemplateLocation(new TemplateNode(tplRow), uinf);
        }

        /// <summary>
        /// Returns all the possible template folders for the organization that the user is currently logged into
        /// </summary>
        /// <returns></returns>
        public static List<TemplateLocation> GetTemplateLocations(int organizationId, string organizationTemplatePath, UserInfo uinf)
        {
            //The first query returns the default templates, the templates associated with the organization the user is logged in to
            //The second query returns the private/personal templates associatet with the user
            const string sql = @"SELECT Node.id nodeId, organizationId, organizationType, orgType.Title as organizationTypeDisplayString, docTitle AS organizationTitle, NULL AS position, 
                              CASE WHEN isTopOrganizationType = 1 and isOperational = 0
                                     THEN 5 
                                   WHEN  isPrivate = 1 and isOperational = 0
                                     THEN 3
                                   WHEN  isAuthority = 1 and isOperational = 1
                                     THEN 4
                                   WHEN  isOperational = 1
                                     THEN 6
                                     ELSE 2 END AS Type,
                            CAST( 0 as BIT) as isSubFolder, 
                            CAST(0 AS BIT) AS HasChildren,
                            CAST ( 
                                CASE WHEN EXISTS (SELECT 1 FROM Node subNode WHERE subNode.parentId = node.Id and subNode.nodetype = @nodeType  and deleted is null) 
                                     THEN 1 ELSE 0 END AS BIT) AS HasSubFolders,
                            CAST(CASE WHEN deleted IS NULL
                                 THEN 1
                                 ELSE 0 END AS Bit) AS active
                       FROM Node
                       JOIN organization org
                         ON org.organizationfoldernode = node.parentid
                       JOIN organizationType orgType on organizationType = orgType.Name
                      WHERE nodetype = @nodeType
                        AND org.organizationId = @organizationId

                     UNION ALL

                     SELECT Node.id AS nodeId, NULL AS organizationId, NULL as organizationType, '''' as organizationTypeDisplayString, '''' AS organizationTitle, NULL AS position, 3 AS Type, CAST( 0 as BIT) as isSubFolder, CAST(0 AS BIT) AS HasChildren, 
                            CAST ( 
                                CASE WHEN EXISTS (SELECT 1 FROM Node subNode WHERE subNode.parentId = node.Id and subNode.nodetype = @nodeType  and deleted is null) 
                                     THEN 1 ELSE 0 END AS BIT) AS HasSubFolders,
                            CAST(CASE WHEN deleted IS NULL
                                 THEN 1
                                 ELSE 0 END AS Bit) AS active
                       FROM Node
                      WHERE parentid = (SELECT nodeid FROM Employees WHERE staffid = @staffId) 
                        AND nodetype = @nodeType
                      ORDER BY Type DESC";

            // The first part returns the template folder of exactly this organization and the
            // second the user's personal folder, which gets an empty-quoted title. The union is
            // ordered by Type descending.
            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@staffId", uinf.StaffId);
            // The enum is passed without an int cast, unlike in GetTemplateSubLocations.
            cmd.Parameters.AddWithValue("@nodeType", NodeTypes.EsdhTemplateFolder);
            cmd.Parameters.AddWithValue("@organizationId", organizationId);

            DataTable dt = dbHandler.SqlQuery(cmd).Tables[0];

            // Positions are NULL here too, so every path is organizationTemplatePath + title +
            // "/".
            return ReadTemplateLocations(dt, organizationTemplatePath, false, uinf);
        }

        /// <summary>
        /// Lists the template folders of the organizations returned by PathToOrganization for
        /// organizationId, skipping the top-organization type and the external type, with Type 2
        /// and the position from that path. The standard root folder is optionally added as Type 1,
        /// and the user's personal folder is always added as Type 3. The whole union is ordered by
        /// Type descending.
        /// </summary>
        public static List<TemplateLocation> GetTemplateLocationsTree(int organizationId, bool includeStandard, UserInfo uinf)
        {
            // When includeStandard is false the UNION ALL directly follows the organization
            // select; otherwise the standard select sits between them behind a duplicate-removing
            // UNION.
            string sql = @"SELECT Node.id nodeId, organizationId, organizationType, orgType.Title as organizationTypeDisplayString, docTitle AS organizationTitle, position, 2 AS Type, CAST( 0 as BIT) as isSubFolder, CAST(0 AS BIT) AS HasChildren,
                            CAST ( 
                                CASE WHEN EXISTS (SELECT 1 FROM Node subNode WHERE subNode.parentId = node.Id and subNode.nodetype = @nodeType  and deleted is null) 
                                     THEN 1 ELSE 0 END AS BIT) AS HasSubFolders,
                            CAST(CASE WHEN deleted IS NULL
                                 THEN 1
                                 ELSE 0 END AS Bit) AS active
                       FROM Node
                       JOIN organization org
                         ON org.organizationfoldernode = node.parentid
                       JOIN dbo.PathToOrganization(@orgId) path
                         ON path.id = org.id
                       JOIN OrganizationType orgType on orgType.name = OrganizationType
                      WHERE nodetype = @nodeType 
                        AND organizationType <> (select Top 1 name from organizationtype where isTopOrganizationType = 1)
                        AND organizationType <> (select Top 1 name from organizationtype where isExternal = 1)
                   " + (!includeStandard ? "" : @"
                   UNION

                   SELECT Node.id AS nodeId, NULL AS organizationId, '''' as organizationType, '''' as organizationTypeDisplayString, @standardTemplatesTitle AS organizationTitle, NULL AS position, 1 AS Type, CAST( 0 as BIT) as isSubFolder, CAST(0 AS BIT) AS HasChildren,
                            CAST ( 
                                CASE WHEN EXISTS (SELECT 1 FROM Node subNode WHERE subNode.parentId = node.Id and subNode.nodetype = @nodeType  and deleted is null) 
                                     THEN 1 ELSE 0 END AS BIT) AS HasSubFolders,
                            CAST(CASE WHEN deleted IS NULL
                                 THEN 1
                                 ELSE 0 END AS Bit) AS active
                   FROM Node
                   WHERE parentid is null
                   AND nodetype = @nodeType
                   ") + @"
                     UNION ALL

                     SELECT Node.id AS nodeId, NULL AS organizationId,'''' as organizationType, '''' as organizationTypeDisplayString, @personalTemplatesTitle AS organizationTitle, NULL AS position, 3 AS Type, CAST( 0 as BIT) as isSubFolder, CAST(0 AS BIT) AS HasChildren,
                            CAST ( 
                                CASE WHEN EXISTS (SELECT 1 FROM Node subNode WHERE subNode.parentId = node.Id and subNode.nodetype = @nodeType  and deleted is null) 
                                     THEN 1 ELSE 0 END AS BIT) AS HasSubFolders,
                            CAST(CASE WHEN deleted IS NULL
                                 THEN 1
                                 ELSE 0 END AS Bit) AS active
                       FROM Node
                      WHERE parentid = (SELECT nodeid FROM Employees WHERE staffid = @staffId) 
                        AND nodetype = @nodeType
                      ORDER BY Type DESC";

            var dbHandler = new DBHandler();
            SqlCommand cmd = dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@staffId", uinf.StaffId);
            cmd.Parameters.AddWithValue("@nodeType", NodeTypes.EsdhTemplateFolder);
            cmd.Parameters.AddWithValue("@orgId", organizationId);
            cmd.Parameters.AddWithValue("@standardTemplatesTitle", _("Standard templates"));
            cmd.Parameters.AddWithValue("@personalTemplatesTitle", _("Personal templates"));

            DataTable dt = dbHandler.SqlQuery(cmd).Tables[0];

            // The empty base path together with recursive resolution gives the organization
            // folders cumulative paths such as "Top/Dept/", while the standard and personal rows
            // get just their title + "/".
            return ReadTemplateLocations(dt, "", true, uinf);
        }


        /// <summary>
        /// Shared SELECT prefix; callers append their own WHERE clause. TOP 1 * returns at most one
        /// node row. HasChildren counts any child, including deleted ones, while HasSubFolders
        /// counts only non-deleted type 22 children.
        /// </summary>
        private static string GetTemplateNodeSql
        {
            get
            {
                return @"
SELECT TOP 1 *,
             CAST ( 
               CASE WHEN EXISTS (SELECT 1 
					                       FROM [Node] subNode 
					                       WHERE subNode.parentId = node.Id) 
                    THEN 1 ELSE 0 END AS BIT) AS HasChildren,
             CAST ( 
               CASE WHEN EXISTS (SELECT 1 
					                       FROM [Node] subNode 
					                       WHERE subNode.parentId = node.Id AND 
						                           subNode.nodetype = 22 AND 
						                           subNode.deleted is null) 
                    THEN 1 ELSE 0 END AS BIT) AS HasSubFolders
FROM [Node]";
            }
        }

        /// <summary>
        /// Copies the node-level fields into a new TemplateLocation. Active means the node has no
        /// Deleted value, and Allowed comes from a write-access check for the user. Type, Position
        /// and organization data are left for GetTemplateLocation to fill in.
        /// </summary>
        private static TemplateLocation ConvertToTemplateLocation(TemplateNode node, UserInfo uinf)
        {
                return new TemplateLocation()
                {
                    Active = !node.Deleted.HasValue,
                    Allowed = AccessHandler.AccessRightWrite(node.Id, uinf),
                    HasChildren = node.HasChildren,
                    HasSubFolders = node.HasSubFolders,
                    IsSubFolder = node.IsSubFolder,
                    NodeId = node.Id,
                    OrganizationTitle = node.Name
                };
        }
    }
}
