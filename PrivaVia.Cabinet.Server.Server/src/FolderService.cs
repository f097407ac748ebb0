/*
 * Builds folder trees for the current user from the node hierarchy and returns them as DTOs. The
 * public tree method fetches the personal folder subtree and the subtree under the user's
 * authority organization folder, labels the top-level entries, and nests the rest with BuildTree;
 * GetSubFolders does the same for any one node. Both rely on one recursive SQL query that returns
 * folders, case links and case dossier folders as a flat list with access and license filtering
 * already applied. BuildTree then nests those rows by matching parent ids and stamps refresh
 * intervals from cached app settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.FolderTrees;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.Cabinet.Server.Server
{
    public class FolderService
    {
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private readonly ICurrentUserInformation CurrentUserInformation;
        private PrivaVia.F2.License.LicenseInformation LicenseInformation;
        private DBHandler Handler;

        /// <summary>
        /// Captures the current user's context, the license information and one database handler
        /// once, so every query and license filter in this instance uses the same values.
        /// </summary>
        public FolderService()
        {
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            LicenseInformation = new LicenseService().LicenseInformation;
            Handler = new DBHandler();
        }

        /// <summary>
        /// Returns the personal top-level folders first, then the shared top-level folders of the
        /// user's authority, each carrying its subtree. Only rows whose parent is the queried root
        /// become top-level entries; deeper rows are placed by BuildTree.
        /// </summary>
        public List<TreeFolderBaseDTO> GetAllSubFoldersAndCases()
        {
            var root = new List<TreeFolderBaseDTO>();

            //Personal folders
            var personalFolders = GetAllSubFoldersAndCases(CurrentUserInformation.CurrentUserInfo.PersonalFolderNodeId);

            foreach (var f in personalFolders.OfType<TreeFolder>().Where(i => i.ParentNodeId == CurrentUserInformation.CurrentUserInfo.PersonalFolderNodeId))
            {
                var folder = f.ToDTO();

                // These special personal folder types get a fixed localized label instead of their
                // stored name; any other type keeps the name from the query.
                switch (f.Type)
                {
                    case TreeFolderTypes.PersonalFolderTopNode:
                        folder.Name = _("Personal Folders");
                        break;

                    case TreeFolderTypes.ManagementCabinetResultsFolder:
                        folder.Name = _("Management cabinet results");
                        break;

                    case TreeFolderTypes.CSearchResultsFolder:
                        folder.Name = _("cSearch results");
                        break;
                }

                // Untyped folders below a personal top node become PersonalFolderNode, which also
                // selects the personal auto-refresh setting.
                BuildTree(personalFolders, folder, TreeFolderTypes.PersonalFolderNode);

                root.Add(folder);
            }

            //Group folders
            var authorityNodeId = EsdhOrganization.GetRegistrationOrganizationFolderNodeId((int) CurrentUserInformation.CurrentUserInfo.AuthorityId);
            var groupFolders = GetAllSubFoldersAndCases(authorityNodeId);

            foreach (var f in groupFolders.OfType<TreeFolder>().Where(i => i.ParentNodeId == authorityNodeId))
            {
                var folder = f.ToDTO();

                // The shared top node is labeled with the title of the organization whose folder
                // node is its parent, which here is authorityNodeId; when the title is DBNull the
                // folder's own name is used.
                if (f.Type == TreeFolderTypes.SharedUnitFolderTopNode)
                {
                    var query     = "select top 1 docTitle from organization where organizationFolderNode = @param1";
                    var organizationNameFromDatabase = new DBHandler().ExecuteScalar(query, f.ParentNodeId);
                    var organizationName = organizationNameFromDatabase == DBNull.Value ? f.Name : (string) organizationNameFromDatabase;
                    folder.Name = _("Shared Folders ({0})", organizationName);
                }

                // Untyped descendants become SharedUnitFolderNode, which selects the public-folder
                // auto-refresh setting.
                BuildTree(groupFolders, folder, TreeFolderTypes.SharedUnitFolderNode);

                root.Add(folder);
            }

            return root;
        }

        /// <summary>
        /// The query includes the root row, so the recursion starts at folderNodeId itself. A
        /// throwaway TreeFolderDTO holding only that id collects the rows whose parent is
        /// folderNodeId, and its Items are returned. The root row is not placed under it, because
        /// its parent differs.
        /// </summary>
        public List<TreeFolderBaseDTO> GetSubFolders(long folderNodeId, TreeFolderTypes defaultFolderType)
        {
            var items = GetAllSubFoldersAndCases(folderNodeId, true);

            var tree = new TreeFolderDTO {FolderNodeId = folderNodeId};

            BuildTree(items, tree, defaultFolderType);

            return tree.Items;
        }

        /// <summary>
        /// Runs the tree query from nodeId and maps each row to a TreeCase, TreeCaseFolder or
        /// TreeFolder in query order. With includeRootInResult false, the recursion starts at the
        /// direct folder children, so nodeId itself is not returned.
        /// </summary>
        private List<TreeFolderBase> GetAllSubFoldersAndCases(long nodeId, bool includeRootInResult = false)
        {
            var items = new List<TreeFolderBase>();

            // Extra AND clauses appended to the query's final WHERE. ISNULL counts rows with no
            // Folders entry as type 0, so case and case folder rows are never removed by them.
            var typeFilter = "";
            // cSearch result folders are kept only if the license includes cSearch and the user
            // also holds the CSearchAccess privilege.
            bool csearchInLicense = LicenseInformation.CSearchLicensed && CurrentUserInformation.CurrentUserInfo.HasUserPrivilege(Product.F2.Common.RolePrivilege.PrivilegeTypeType.CSearchAccess);
            if (!csearchInLicense)
                typeFilter += string.Format(" AND (ISNULL(Folders.foldertype, 0) != {0})", (int) TreeFolderTypes.CSearchResultsFolder);
            // Management cabinet result folders are kept if either the demo license or the full
            // license is present.
            bool managementCabinetModuleInLicense = LicenseInformation.ManagementCabinetsDemoLicensed || LicenseInformation.ManagementCabinetsLicensed;
            if (!managementCabinetModuleInLicense)
                typeFilter += string.Format(" AND (ISNULL(Folders.foldertype, 0) != {0})", (int) TreeFolderTypes.ManagementCabinetResultsFolder);


            //Queries node and esdhcasebase (dossier and case structure)
            //cte starts with the root node and goes recursively downwards in the tree; unlicensed folder types and cases that the user does not have access to read are filtered out afterwards
            //then it queries each node in the cte to see if the node is a case link (a shortcut to a case in the dossier/case structure)
            //if it is a case link then the title is fetched from esdhcasebase and included in the result for that node 
            string query = $@"
WITH x AS
	(SELECT 
		Id AS FolderNodeId,
		CAST(NULL as bigint) AS LinkNodeId, 
		ParentId, 
		Name, 
		nodetype,
		DisplayIndex,
		BinnedBy,
		BinnedDate,
		CAST(NULL AS bigint) AS casenodeid 
		FROM 
			Node
        WHERE 
			{(includeRootInResult ? "Id = @parentId" : "ParentId = @parentId")}
			AND nodetype = 3

	UNION ALL

   	SELECT 
		(CASE 
			WHEN 
				node.nodetype = 3 
			THEN 
				node.id 
			ELSE NULL 
		END) AS FolderNodeId, 
		(CASE 
			WHEN 
				node.nodetype = 12 
			THEN 
				node.id 
			ELSE 
				NULL 
		END) AS LinkNodeId,
		Node.ParentId,
		Node.Name, 
		Node.nodetype,
		Node.DisplayIndex,
		Node.BinnedBy,
		Node.BinnedDate,
		l.casenodeid 
	FROM 
		Node

    OUTER APPLY 
		(SELECT 1 
			ISCASELINK, 
			targetid AS casenodeid 
		FROM 
			links 
		
		JOIN 
			esdhcasebase 
		ON 
			esdhcasebase.nodeid = targetid 
		where 
			links.nodeid = node.id ) 
		AS l

        INNER JOIN 
			x 
		ON 
			node.ParentId = x.FolderNodeId 
        WHERE 
			node.deleted IS NULL 
			AND node.nodetype IN (3, 12) 
			AND (node.nodetype = 3 OR iscaselink = 1))

SELECT 
	x.FolderNodeId,
	x.LinkNodeId,
	x.ParentId AS ParentNodeId,
    CASE 
		WHEN 
			Folders.FolderType IS NOT NULL 
		THEN 
			Folders.FolderType
        ELSE 
			CaseFolders.FolderType
    END AS [Type],
	CASE
		WHEN 
			CaseFolders.FolderType IS NOT NULL 
			AND CaseFolders.FolderType = {(int) TreeFolderTypes.TreeCase} 
		THEN 
			EsdhCaseBase.title
        WHEN 
			CaseFolders.FolderType IS NOT NULL 
			AND CaseFolders.FolderType = {(int) TreeFolderTypes.TreeCaseFolder} 
		THEN 
			CaseFolders.CaseFolderTitle
        ELSE 
			x.name
    END AS [Name],
	F2Case.F2CaseNumber,
	F2Case.nodeId AS CaseNodeId,
	CaseFolders.CaseFolderId,
	CaseFolders.CaseFolderParentId,
	CaseFolders.CaseFolderListChangedDate,
	CaseFolders.CaseDossierFolderLeftValue
FROM 
	x

LEFT OUTER JOIN 
	Folders 
ON 
	Folders.nodeId = x.FolderNodeId

LEFT OUTER JOIN 
	EsdhCaseBase 
ON 
	EsdhCaseBase.nodeId = x.casenodeid 

LEFT OUTER JOIN 
	F2Case 
ON
	F2Case.nodeId = x.casenodeid 

OUTER APPLY
	(SELECT 
		[read], 
		EsdhCaseBase.nodeId 
	FROM 
		DBO.ACCESSRIGHTS(EsdhCaseBase.nodeId, @staffId) 
	WHERE 
		[Read] = 1) 
	AS ac
      
OUTER APPLY
	(SELECT 
		1000008 AS FolderType,
		CaseDossierFolder.Title AS CaseFolderTitle,
		CaseDossierFolder.Id AS CaseFolderId,
		CaseDossierFolder.CaseDossierFolder_Id AS CaseFolderParentId,
		ISNULL(NodeChanged.ChangedDate, EsdhCaseBase.LastUpdated) AS CaseFolderListChangedDate,
		CaseDossierFolder.LeftValue AS CaseDossierFolderLeftValue
	FROM 
		CaseDossierFolder 

    INNER JOIN 
		NodeChanged 
	ON 
		NodeChanged.NodeId = F2Case.nodeId

	WHERE 
		F2Case.nodeId IS NOT NULL 
		AND F2Case_Id = F2Case.nodeId 
		AND NodeChanged.Client = 'CaseFolderList'

	UNION 

	SELECT
		1000007 FolderType,
        NULL CaseFolderTitle,
        NULL CaseFolderId,
        NULL CaseFolderParentId,
        ISNULL(
			(SELECT 
				MAX(ChangedDate) 
			FROM 
				NodeChanged
			WHERE 
				NodeChanged.NodeId = F2Case.nodeId
				AND NodeChanged.Client = 'CaseFolderList'),
			EsdhCaseBase.LastUpdated) AS CaseFolderListChangedDate,
			NULL CaseDossierFolderLeftValue
        FROM 
			x
        WHERE 
			F2Case.nodeId IS NOT NULL) 
	AS CaseFolders

WHERE 
	(casenodeid IS NULL OR ac.[Read] = 1){typeFilter}
ORDER BY ParentNodeId, CaseFolders.CaseDossierFolderLeftValue, Name
OPTION (RECOMPILE)";

            // In the CTE only rows with a FolderNodeId recurse, because the join is on
            // x.FolderNodeId. Link rows have a null FolderNodeId, so the walk stops at each case
            // link. The CaseFolders apply gives a case link one row for the case plus one per
            // dossier folder of that case. Its second half selects from x, and UNION merges those
            // identical rows into one. The final WHERE drops case rows the user cannot read but
            // keeps plain folders, whose casenodeid is null.
            var command = Handler.BuildCommand(query);
            // @parentId is the start node of the CTE; @staffId is passed to ACCESSRIGHTS to decide
            // read access for each case.
            command.Parameters.Add("@parentId", SqlDbType.BigInt, 4).Value = nodeId;
            command.Parameters.Add("@staffId", SqlDbType.BigInt, 4).Value = CurrentUserInformation.CurrentUserInfo.StaffId;

            var folders = Handler.SqlQuery(command);

            foreach (DataRow row in folders.Tables[0].Rows)
            {
                TreeFolderBase item = null;

                // A null or unlisted Type falls through to TreeFolder, so folder rows without a
                // Folders entry are still returned as plain folders.
                switch (row.GetNullableEnum<TreeFolderTypes?>("Type"))
                {
                    case TreeFolderTypes.TreeCase:
                    case TreeFolderTypes.TreeCaseFolder:

                        if (row.GetNullableEnum<TreeFolderTypes?>("Type") == TreeFolderTypes.TreeCase)
                            item = new TreeCase();
                        else
                            item = new TreeCaseFolder();
                        // Case and case folder rows are both filled through the TreeCase mapping;
                        // each object keeps its own runtime type, which BuildTree checks later.
                        GenericHandler<TreeCase>.AddValuesToObject(item, row);
                        break;

                    default:

                        item = new TreeFolder();
                        GenericHandler<TreeFolder>.AddValuesToObject(item, row);
                        break;
                }

                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Fills root.Items recursively from the flat list, scanning all items at every node. A
        /// TreeFolderDTO takes items whose ParentNodeId is its FolderNodeId. A case takes case
        /// folders of its own link with CaseFolderParentId 0. A case folder takes case folders of
        /// the same link whose parent is its CaseFolderId. Matching on LinkNodeId keeps folders
        /// apart when one case is linked in two places.
        /// </summary>
        private static void BuildTree(List<TreeFolderBase> items, TreeFolderBaseDTO root, TreeFolderTypes defaultType)
        {
            //Sort case folders by padded name 
            if (root is TreeCaseFolderDTO)
            {
                var subItems = items.OfType<TreeCaseFolder>()
                                    .Where(f => f.LinkNodeId == ((TreeCaseFolderDTO) root).LinkNodeId && f.CaseFolderParentId == ((TreeCaseFolderDTO) root).CaseFolderId)
                                    .OrderBy(caseFolder => caseFolder.Name.PadNumbers())
                                    .Select(i => i.ToCaseFolderDTO());
                ((TreeCaseFolderDTO) root).Items.AddRange(subItems);
                foreach (var child in ((TreeCaseFolderDTO) root).Items)
                    BuildTree(items, child, defaultType);
            }
            else if (root is TreeCaseDTO)
            {
                var subItems = items.OfType<TreeCaseFolder>()
                                    .Where(f => f.LinkNodeId == ((TreeCaseDTO) root).LinkNodeId && f.CaseFolderParentId == 0)
                                    .OrderBy(caseFolder => caseFolder.Name.PadNumbers())
                                    .Select(i => i.ToCaseFolderDTO());
                ((TreeCaseDTO) root).Items.AddRange(subItems);
                foreach (var child in ((TreeCaseDTO) root).Items)
                    BuildTree(items, child, defaultType);
            }
            else if (root is TreeFolderDTO)
            {
                // Case folder rows carry the link's ParentNodeId, so they are excluded here and
                // attached under their case instead of appearing as siblings of the link.
                var folders = items.Where(f => f.ParentNodeId == ((TreeFolderDTO) root).FolderNodeId && !(f is TreeCaseFolder))
                                   .OrderBy(folder => folder.Name.PadNumbers());

                foreach (var folder in folders)
                {
                    TreeFolderBaseDTO dtoObj = null;

                    if (folder is TreeCase)
                        dtoObj = ((TreeCase) folder).ToCaseDTO();
                    else
                        dtoObj = ((TreeFolder) folder).ToDTO();

                    ((TreeFolderDTO) root).Items.Add(dtoObj);
                }

                // A folder with no stored type takes defaultType; for example, a plain subfolder
                // in the personal tree becomes PersonalFolderNode before its own children are
                // built.
                if (((TreeFolderDTO) root).Type == null || ((TreeFolderDTO) root).Type == 0)
                    ((TreeFolderDTO) root).Type = defaultType;

                foreach (TreeFolderBaseDTO folder in ((TreeFolderDTO) root).Items)
                    BuildTree(items, folder, defaultType);
            }

            // Intervals are stamped on every DTO visited, including cases and case folders, but
            // only when the setting that matches defaultType is on; any other default type gets
            // none.
            if ((bool) Caching.CacheAppSettings.AutoRefreshPersonalFolders && defaultType == TreeFolderTypes.PersonalFolderNode)
                SetRefreshIntervals(root);

            if ((bool) Caching.CacheAppSettings.AutoRefreshPublicFolders && defaultType == TreeFolderTypes.SharedUnitFolderNode)
                SetRefreshIntervals(root);
        }

        /// <summary>
        /// Each enabled category gets the same DefaultAutoUpdateInterval; disabled categories keep
        /// whatever value the DTO already holds.
        /// </summary>
        private static void SetRefreshIntervals(TreeFolderBaseDTO f)
        {
            if ((bool) Caching.CacheAppSettings.AutoRefreshDossiers)
                f.RefreshIntervalWhenActiveDossiers = Caching.CacheAppSettings.DefaultAutoUpdateInterval.Value;
            if ((bool) Caching.CacheAppSettings.AutoRefreshCases)
                f.RefreshIntervalWhenActiveCases = Caching.CacheAppSettings.DefaultAutoUpdateInterval.Value;
            if ((bool) Caching.CacheAppSettings.AutoRefreshDocuments)
                f.RefreshIntervalWhenActiveDocuments = Caching.CacheAppSettings.DefaultAutoUpdateInterval.Value;
            if ((bool) Caching.CacheAppSettings.AutoRefreshRequisitions)
                f.RefreshIntervalWhenActiveRequisitions = Caching.CacheAppSettings.DefaultAutoUpdateInterval.Value;
        }
    }
}
