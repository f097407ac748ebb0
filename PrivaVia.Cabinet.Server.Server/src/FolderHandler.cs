/*
 * Manages folder nodes in a tree of nodes: creating, reading, renaming, moving, copying and
 * deleting folders, and listing a user's personal and shared folder trees. Most reads and writes
 * go through a GenericHandler<Folder> built with this handler as its owner. GetCustomReadSql
 * extends the base read SQL with filters that hide cSearch and management cabinet folders when the
 * license or user privilege does not allow them, and the recursive raw-SQL queries build the same
 * filters themselves. Deletion runs through ValidateFolderDeletion, which rejects folders that
 * have subfolders or a special type and asks for an MD5-based confirmation for non-empty personal
 * folders. The accepted MD5 is held in a field while DeleteFolder runs, so BeforeDelete can
 * validate again with it. Grid layout settings, keyed by tree id, are created with a folder and
 * removed after it is deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using PrivaVia.Authenticate.Client;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Cabinet.Server.Server.Caching;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.License;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling;
using PrivaVia.Product.F2.Common.FolderTrees;
using PrivaVia.Utility;
using log4net;
using PrivaVia.Cabinet.Server.Server.License;

namespace PrivaVia.Cabinet.Server.Server
{
  public class FolderHandler : NodeBaseHandler
  {
    readonly static ILog logger = LogManager.GetLogger(typeof(FolderHandler));
    /// <summary>
    /// Localizes message templates that use string.Format-style placeholders; every user-facing
    /// exception text in this handler is built through it.
    /// </summary>
    static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    /// <summary>
    /// Does the actual Folder persistence; it is constructed with this handler passed in, so the
    /// overrides here are attached to its operations.
    /// </summary>
    GenericHandler<Folder> handler;
    /// <summary>
    /// Creates default grid layouts for new folders and removes them for deleted ones.
    /// </summary>
    GridSettingsHandler gridSettingsHandler;
    /// <summary>
    /// Read once in the constructor, so license changes are only seen by handler instances created
    /// afterwards.
    /// </summary>
    LicenseInformation licenseInformation;


    /// <summary>
    /// Adds one condition per hidden folder type, joining with " AND " only when the clause already
    /// has content. With an empty clause and neither feature allowed, the result is "
    /// (ISNULL(foldertype, 0) != cSearch) AND (ISNULL(foldertype, 0) != ManagementCabinet)", using
    /// the enum values. ISNULL maps an untyped folder to 0, so plain folders still pass the filter.
    /// </summary>
    public override void GetCustomReadSql(ref string joinSql, ref string whereClause, 
      ref Dictionary<string, object> cmdParams, ref string preSelect)
    {
      base.GetCustomReadSql(ref joinSql, ref whereClause, ref cmdParams, ref preSelect);
      // cSearch folders need both the license and the user's CSearchAccess privilege; either one
      // missing hides them.
      var canSeecSearchFolders = licenseInformation.CSearchLicensed &&
        CurrentUserInfo.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.CSearchAccess);

      if (canSeecSearchFolders == false)
      {
        whereClause += (string.IsNullOrWhiteSpace(whereClause) ? " " : " AND ") + 
          string.Format("(ISNULL(foldertype, 0) != {0})", (int)Folder.FolderTypes.cSearch);
      }
      
      // Management cabinet folders need only one of the two licenses; there is no per-user
      // privilege check for them.
      var canSeeManagementCabinetFolders = licenseInformation.ManagementCabinetsDemoLicensed || licenseInformation.ManagementCabinetsLicensed;
      
      if (canSeeManagementCabinetFolders == false)
      {
        whereClause += (string.IsNullOrWhiteSpace(whereClause) ? " " : " AND ") + 
        string.Format("(ISNULL(foldertype, 0) != {0})", (int)Folder.FolderTypes.ManagementCabinet);
      }
    }
    public FolderHandler()
    {
      var relationName = GenericHandler<Folder>.GetRelationName(typeof(Folder));
      handler = new GenericHandler<Folder>(this);
      gridSettingsHandler = new GridSettingsHandler();
      licenseInformation = new LicenseService().LicenseInformation;
    }


    /// <summary>
    /// Checks the folder again, using whatever override MD5 DeleteFolder stored, before the base
    /// delete runs. For a personal folder, all of its links are removed first.
    /// </summary>
    public override void BeforeDelete(object obj)
    {
      var folder = (Folder)obj;
      ValidateFolderDeletion(folder, CanDeleteFolder_OverrideMd5);

      if (IsPersonalFolder(folder))
      {
        new LinkHandler().DeleteAllLinksInFolder(folder.NodeId);
      }

      base.BeforeDelete(obj);
    }





    /// <summary>
    /// Grid settings are removed only after the base delete path has been reached, so a rejected
    /// delete keeps the folder's layout.
    /// </summary>
    public override void AfterDelete(object obj)
    {
      var folder = (Folder)obj;

      gridSettingsHandler.DeleteGridSettingsForFolder(folder.NodeId);

      base.AfterDelete(obj);
    }


    /// <summary>
    /// Passes null layout settings, so Create writes no grid settings for the new folder.
    /// </summary>
    public Folder CreateWithDefaultLayout(long parentNodeId, string foldername, string description = null, Folder.FolderTypes? type = null, bool doNotCheckParentFolder = false)
    {
      return Create(parentNodeId, foldername, description, null, type, doNotCheckParentFolder);
    }
    
    /// <summary>
    /// When doNotCheckParentFolder is false, the parent is loaded through Get, which throws if the
    /// parent is missing and rejects cSearch and management cabinet parents.
    /// </summary>
    public Folder Create(long parentNodeId, string foldername, string description, XmlDocument layoutSettings, Folder.FolderTypes? type = null, bool doNotCheckParentFolder = false)
    {
      logger.DebugFormat("Creating new folder: {0}, with parentNodeId: {1}", foldername, parentNodeId);
      var folder = new Folder();

      // Check if we can copy to folder (if the parent is a management cabinet we will not be able to, and also if it's a c-search)
      if (doNotCheckParentFolder == false)
      {
        var parentFolder = Get(parentNodeId, false);
        if (parentFolder.Type == Folder.FolderTypes.cSearch ||
            parentFolder.Type == Folder.FolderTypes.ManagementCabinet)
        {
          throw new NonCriticalServerException(_("The folder {0} can't contains folders", parentFolder.Name));
        }
      }

      folder.parentId = parentNodeId;
      folder.Name = foldername;
      folder.Description = description;
      folder.Type = type;
      
      // The tree id below is built from the folder after this create, so the layout step must stay
      // after it.
      handler.Create(folder);

      if (layoutSettings != null)
      {
        var treeId = TreeIdHelper.MakeId(folder);
        gridSettingsHandler.CreateNewDefaultGridSettings(layoutSettings, treeId);
      }

      return folder;
    }

    /// <summary>
    /// Walks the names one level at a time and creates only the missing levels. For (10, "A", "B"),
    /// it looks for a non-deleted folder "A" under node 10 and creates it if there is none, then
    /// does the same for "B" under A's node id, and returns B. An existing match is reused even
    /// when its type would block creating children under it, but a new child under such a folder
    /// makes CreateWithDefaultLayout throw.
    /// </summary>
    public Folder EnsurePathExists(long parentFolderNodeId, params string[] subPath)
    {
      if (subPath == null || subPath.Length == 0)
        throw new ArgumentException(_("At least one folder name must be specified"), "subPath");

      Folder currentFolder = null;
      foreach (var path in subPath)
      {
        var parameters = new Dictionary<string, object>()
                           {
                             { "parentId", parentFolderNodeId },
                             { "name", path },
                           };
        currentFolder = handler.Read("Node.parentId = @parentId and Node.name = @name " +
                                     "and Node.Deleted is null and node.nodeType=" + (int)NodeTypes.Folder,
                                     parameters).FirstOrDefault();
        if (currentFolder == null)
          currentFolder = CreateWithDefaultLayout(parentFolderNodeId, path);
        // Moves the search one level down, so the next name is looked up under the folder just
        // found or created.
        parentFolderNodeId = currentFolder.NodeId;
      }

      return currentFolder;
    }

    /// <summary>
    /// Unlike Read, this never returns null: a missing folder becomes an
    /// UpdatedByAnotherUserException. useLock is passed through to the generic read for callers
    /// that go on to update the folder.
    /// </summary>
    private Folder Get(long nodeId, bool useLock)
    {
      var f = new Folder();
      f.NodeId = nodeId;

      f = handler.Read(f, useLock, true);

      if (f == null)
        throw new UpdatedByAnotherUserException("Folder with nodeid = " + nodeId + " not found");

      return f;
    }

    /// <summary>
    /// Returns whatever the generic read yields, which may be null; it does not throw for a missing
    /// folder.
    /// </summary>
    public Folder Read(long nodeId)
    {
      var folder = new Folder { NodeId = nodeId };

      return handler.Read(folder, false, true);
    }

    #region cSearch

    /// <summary>
    /// The query already limits rows to FolderType = 1 and the given id. The result is still
    /// checked for exactly one row with a mapped Type equal to cSearch, so zero rows, several rows
    /// or a null type all give false.
    /// </summary>
    public bool IsFoldercSearch(long nodeId)
    {
      var result = handler.ReadFromRawSql(@"select 
            Id, parentid, Node.Name, nodetype, DisplayIndex, BinnedBy, BinnedDate, FolderType, [Description] 
          from 
            Folders 
              join 
                Node 
                  on Folders.nodeId = Node.id 
          where FolderType = 1 AND id = @nodeId", new { nodeId });

      if (result.Count != 1 || result.First().Type.HasValue == false)
        return false;

      return result.First().Type.Value == Folder.FolderTypes.cSearch;
    }

    /// <summary>
    /// Gets the cSearchFolderNodeId for someone with the staffid. 
    /// There is supposed to be only one cSearch folder.
    /// If something fails, null is returned. Make sure you account for failures.
    /// A failure could also be due to user does not have correct priveldges to read the </summary>
    /// <param name="staffId">The staffId to find one cSearch folder for</param>
    /// <returns>The nodeId of the folder or null</returns>
    public long? GetcSearchFolderNodeId(int staffId)
    {
      // Looks for a folder whose parent node is the employee's node. Both zero matches and more
      // than one match give null, so callers cannot tell "none" from "ambiguous".
      var result = handler.ReadFromRawSql(@"select 
            Id, parentid, Node.Name, nodetype, DisplayIndex, BinnedBy, BinnedDate, FolderType, [Description] 
          from 
            Folders 
              join 
                Node 
                  on Folders.nodeId = Node.id 
              join 
                Employees 
                  on Node.parentid = Employees.nodeId 
          where FolderType = 1 and Employees.staffid = @staffId", new { staffId });

      if (result.Count == 1)
        return result.First().NodeId;

      return null;
    }
    #endregion

    #region ManagementCabinet

    public bool IsFolderManagementCabinet(long nodeId)
    {
      // Same shape as IsFoldercSearch, but it filters on FolderType = 2 and compares with
      // ManagementCabinet.
      var result = handler.ReadFromRawSql(@"select 
            Id, parentid, Node.Name, nodetype, DisplayIndex, BinnedBy, BinnedDate, FolderType, [Description] 
          from 
            Folders 
              join 
                Node 
                  on Folders.nodeId = Node.id 
          where FolderType = 2 AND id = @nodeId", new { nodeId });

      if (result.Count != 1 || result.First().Type.HasValue == false)
        return false;

      return result.First().Type.Value == Folder.FolderTypes.ManagementCabinet;
    }

    /// <summary>
    /// Gets the ManagementCabinetFolderNodeId for someone with the staffid. 
    /// There is supposed to be only one ManagementCabinet folder.
    /// If something fails, null is returned. Make sure you account for failures.
    /// A failure could also be due to user does not have correct priveldges to read the </summary>
    /// <param name="staffId">The staffId to find one ManagementCabinet folder for</param>
    /// <returns>The nodeId of the folder or null</returns>
    public long? GetManagementCabinetFolderNodeId(int staffId)
    {
      // Same lookup as GetcSearchFolderNodeId but for FolderType = 2; it returns a node id only
      // when exactly one row matches.
      var result = handler.ReadFromRawSql(@"select 
            Id, parentid, Node.Name, nodetype, DisplayIndex, BinnedBy, BinnedDate, FolderType, [Description] 
          from 
            Folders 
              join 
                Node 
                  on Folders.nodeId = Node.id 
              join 
                Employees 
                  on Node.parentid = Employees.nodeId 
          where FolderType = 2 and Employees.staffid = @staffId", new { staffId });

      if (result.Count == 1)
        return result.First().NodeId;

      return null;
    }
    #endregion
    /// <summary>
    /// Sets the description for a folder
    /// </summary>
    /// <param name="nodeId"></param>
    /// <param name="newDescription"></param>
    public void SetDescription(long nodeId, string newDescription)
    {
      logger.DebugFormat("Setting description for folder {0}", nodeId);

      // Reads with a lock before changing the description, and Get throws if the folder is gone.
      var folder = Get(nodeId, true);
      folder.Description = newDescription;

      handler.Update(folder);
    }

    /// <summary>
    /// Renames a folder
    /// </summary>
    /// <param name="nodeId"></param>
    /// <param name="newName"></param>
    /// <returns></returns>
    public string RenameFolder(long nodeId, string newName)
    {
      logger.DebugFormat("Renaming node {0} to {1}", nodeId, newName);
      var folder = Get(nodeId, true);

      // Only cSearch folders are refused here; the rename itself, and any checks that come with
      // it, are left to NodeHandler.RenameNode.
      if (folder.Type == Folder.FolderTypes.cSearch)
        throw new ValidationException(_("The folder '{0}' cannot be renamed.", folder.Name));

      return NodeHandler.RenameNode(newName, nodeId, CurrentUserInfo);
    }
      
    /// <summary>
    /// Validates with the caller's confirmation MD5 first, so a non-empty personal folder throws a
    /// UserInteractionException carrying the MD5 that the caller must send back on a retry.
    /// </summary>
    public void DeleteFolder(DeleteFolderArgs deleteFolderArgs)
    {
      logger.DebugFormat("Deleting folder {0}", deleteFolderArgs.NodeId);

      var folder = new Folder() { NodeId = deleteFolderArgs.NodeId };
      ValidateFolderDeletion(folder, deleteFolderArgs.OverrideMd5);

      handler.Read(folder, true, true);
      if (folder != null)
      {

        // Exposes the caller's MD5 to BeforeDelete for the duration of the delete call, then
        // clears it.
        CanDeleteFolder_OverrideMd5 = deleteFolderArgs.OverrideMd5;
        handler.Delete(folder);
        CanDeleteFolder_OverrideMd5 = null;
      }
    }
    /// <summary>
    /// Null outside DeleteFolder, so a delete that reaches BeforeDelete any other way succeeds only
    /// for folders that need no confirmation.
    /// </summary>
    private string CanDeleteFolder_OverrideMd5 = null;

    /// <summary>
    /// Checks run in this order: the folder still exists, it has no non-deleted subfolders, it is
    /// not a cSearch or management cabinet folder, and its content allows deletion.
    /// </summary>
    public void ValidateFolderDeletion(Folder folder, string overrideMd5 = null)
    {
      var newFolder = handler.Read(folder, false, true);
      if (newFolder == null)
        throw new ValidationException(_("The folder dosent exist anymore"));

      if (GetSubFolders(newFolder.NodeId, "CanDelete").Any())
      {
        // cant delete folder if it has sub folders
        throw new ValidationException(
          _("The folder '{0}' cannot be deleted because it has one ore more subfolders.", newFolder.Name));
      }

      if (newFolder.Type == Folder.FolderTypes.cSearch || newFolder.Type == Folder.FolderTypes.ManagementCabinet)
      {
        // cant delete cSearch or management cabinet folder
        throw new ValidationException(_("The folder '{0}' cannot be deleted.", newFolder.Name));
      }

      ValidateFolderDeletionBasedOnContent(newFolder, overrideMd5);
    }

    /// <summary>
    /// An empty folder passes at once. A non-empty shared folder is always refused, and the message
    /// tells whether the user can read any linked item in it. A non-empty personal folder needs
    /// confirmation.
    /// </summary>
    private void ValidateFolderDeletionBasedOnContent(Folder folder, string overrideMd5)
    {
      if (IsEmpty(folder))
        return;

      if (!IsPersonalFolder(folder))
      {
        if (ContainsLinksVisibleForTheUser(folder.NodeId))
          throw new ValidationException(_("The shared folder '{0}' cannot be deleted because it is not empty.",
                                          folder.Name));
        else
          throw new ValidationException(_("The shared folder '{0}' cannot be deleted because it contains dossiers you do not have access to.",
                                        folder.Name));
      }

      // The message text depends on the folder name, the localization and whether readable links
      // exist. A confirmation therefore only matches if it was made for exactly the same wording.
      string message = ContainsLinksVisibleForTheUser(folder.NodeId)
                         ? _("Your personal folder '{0}' is not empty. Are you sure you want to delete it? The folder contents will not be deleted.",
                             folder.Name)
                         : _("Your personal folder '{0}' has contents you don't have access to. Are you sure you want to delete it? The folder contents will not be deleted.",
                             folder.Name);

      // The client proves it showed this exact message by sending back its MD5 as overrideMd5; any
      // mismatch, including a null override, raises the interaction exception again with the
      // expected hash.
      var md5 = MD5.CalculateMD5String(message);
      if (md5 != overrideMd5)
        throw new UserInteractionException(message) { MD5 = md5 };
    }

    /// <summary>
    /// True when at least one link directly in the folder points to a target that the current staff
    /// member has Read = 1 on, according to ACCESSRIGHTS.
    /// </summary>
    private bool ContainsLinksVisibleForTheUser(long folderNodeId)
    {
      var dbHandler = new DBHandler();
      string queryText = @"select targetId from Node
                         join Links on Node.id = Links.nodeId
                       where Node.parentid = @folderNodeId
                         and exists
                           (select * from DBO.ACCESSRIGHTS(targetId, @staffId)
                            where [Read] = 1)";
      SqlCommand queryDossiers = dbHandler.BuildCommand(queryText);
      queryDossiers.Parameters.Add("@folderNodeId", SqlDbType.BigInt).Value = folderNodeId;
      queryDossiers.Parameters.Add("@staffId", SqlDbType.BigInt).Value = CurrentUserInfo.StaffId;

      DataSet ds = dbHandler.SqlQuery(queryDossiers);
      return ds.Tables[0].Rows.Count > 0;
    }

    private bool IsEmpty(Folder folder)
    {
      // Counts every kind of subnode, so a folder that holds only links is not empty.
      return NodeHandler.GetNumberOfSubnodes(folder.NodeId) == 0;
    }

    private bool IsPersonalFolder(Folder folder)
    {
      // Personal means the folder lies under the current user's personal root, as decided by
      // TreeHandler.IsDecendantOf.
      return TreeHandler.IsDecendantOf(folder.NodeId, CurrentUserInfo.PersonalFolderNodeId);
    }

    /// <summary>
    /// Returns only the direct, non-deleted folder children, ordered by name, with no row limit.
    /// hintComment is appended as a trailing SQL comment with carriage returns and line feeds
    /// removed, so it stays on one line.
    /// </summary>
    public List<Folder> GetSubFolders(long nodeId, string hintComment)
    {
      var parameters = new Dictionary<string, object>();
      parameters["@parentId"] = nodeId;

      var folders = handler.Read("node.parentId = @parentId and node.Deleted is null and node.nodeType=" +
                                 (int)NodeTypes.Folder + " " + (!string.IsNullOrEmpty(hintComment) ? " --" + hintComment.Replace("\r", "").Replace("\n", "") : ""),
                                 parameters, int.MaxValue, "node.name");

      return folders;
    }

    public List<Folder> GetParentFolders(long nodeId)
    {
      List<Folder> folders = new List<Folder>();
      // Only folder nodes on the path are loaded, in the order GetPathNodes returns them; Get
      // throws if any of them cannot be read.
      SimpleNode[] nodes = TreeHandler.GetPathNodes(nodeId);
      foreach (SimpleNode node in nodes)
      {
        if (node.NodeType == NodeTypes.Folder)
          folders.Add(Get(node.NodeId, false));
      }
      return folders;
    }

    public List<Folder> GetTopLevelSharedFolders()
    {
      // Shared top-level folders are the direct children of the folder that belongs to the current
      // user's authority.
      long authorityFolderNodeId = EsdhOrganization.GetRegistrationOrganizationFolderNodeId((int)CurrentUserInfo.AuthorityId);
      return GetSubFolders(authorityFolderNodeId, "Authority");
    }

    public List<Folder> GetTopLevelPersonalFolders()
    {
      return GetSubFolders(CurrentUserInfo.PersonalFolderNodeId, "Personal");
    }

    /// <summary>
    /// Searches only the direct children of the current user's personal root. It returns null when
    /// none match and throws when more than one match, so duplicates of a type fail loudly.
    /// </summary>
    public Folder GetFolderByType(Folder.FolderTypes folder)
    {
      var parameters = new Dictionary<string, object>();
      parameters["@parentId"] = CurrentUserInfo.PersonalFolderNodeId;
      parameters["@folderType"] = (int)folder;

      var folders = handler.Read("node.parentId = @parentId and node.Deleted is null and node.nodeType=" +
                                 (int)NodeTypes.Folder + " and folderType=@folderType",parameters);

      if (!folders.Any())
        return null;

      if (folders.Count > 1)
      {
        throw new Exception(string.Format("Found more than one {0}folder for user with staffId: {1}", folder,
                                          CurrentUserInfo.StaffId));
      }

      return folders[0];
    }

    /// <summary>
    /// Builds one flat list: every folder under the chosen user's personal root first, then every
    /// folder under that user's authority folder, each part ordered by parent id and name. Untyped
    /// folders are given a default type in memory only.
    /// </summary>
    public List<Folder> GetFoldersTree(GetFoldersTreeArgs args)
    {
      logger.DebugFormat("Getting entire folders tree for current user");

      var teamGroups = new List<Folder>();
        
      // Finn brukeren vi skal hente folder tree for
      var user = (args.DocId == null ) ? CurrentUserInfo : EmployeeHandler.GetCompleteUserInfo(UserHandler.GetStaffId(args.DocId.Value));
      var rootFolders = GetAllSubFolders(user.PersonalFolderNodeId);
      // Hvis auto refresh er skrudd på, så sett auto refresh intervallet på folderet satt i konfigurasjonen
      // setter default type på folder til brukerens folder :/
      rootFolders.ForEach(f =>
                            {
                              if(f.Type == null)
                                f.Type = Folder.FolderTypes.PersonalFolder;

                              if (CacheAppSettings.AutoRefreshPersonalFolders)
                                SetRefreshIntervals(f);
                            } 
      );



      teamGroups.AddRange(rootFolders);

      // AuthorityId.Value throws if the chosen user has no authority.
      var authorityFolderNodeId = EsdhOrganization.GetRegistrationOrganizationFolderNodeId(user.AuthorityId.Value);
      var authorityFolders = GetAllSubFolders(authorityFolderNodeId);

      authorityFolders.ForEach(f => {
                                      if (f.Type == null)
                                        f.Type = Folder.FolderTypes.SharedFolder;

                                      if (CacheAppSettings.AutoRefreshPublicFolders)
                                        SetRefreshIntervals(f);
                                    });
      teamGroups.AddRange(authorityFolders);

      return teamGroups;
    }

    /// <summary>
    /// Each content kind gets the shared default interval only when its own switch is on.
    /// DefaultAutoUpdateInterval.Value throws if the interval is null while any switch is on.
    /// </summary>
    public void SetRefreshIntervals(Folder f)
    {
      if(CacheAppSettings.AutoRefreshDossiers)
        f.RefreshIntervalWhenActiveDossiers = CacheAppSettings.DefaultAutoUpdateInterval.Value;
      
      if(CacheAppSettings.AutoRefreshCases)
        f.RefreshIntervalWhenActiveCases = CacheAppSettings.DefaultAutoUpdateInterval.Value;
      
      if(CacheAppSettings.AutoRefreshDocuments)
        f.RefreshIntervalWhenActiveDocuments = CacheAppSettings.DefaultAutoUpdateInterval.Value;

      if(CacheAppSettings.AutoRefreshRequisitions)
        f.RefreshIntervalWhenActiveRequisitions = CacheAppSettings.DefaultAutoUpdateInterval.Value;
    }

    public List<Folder> GetAllSubFolders(long nodeId)
    {
      var folders = new List<Folder>();
      // Collects the folder-type filters for the anchor of the query below. Each part starts with
      // " AND " because the anchor already has conditions, and the column is qualified with
      // Folders because both tables are joined there.
      var cSearchRestriction = "";

      var canSeecSearchFolders = licenseInformation.CSearchLicensed &&
      CurrentUserInfo.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.CSearchAccess);

      if (canSeecSearchFolders == false)
      {
        cSearchRestriction += string.Format(" AND (ISNULL(Folders.foldertype, 0) != {0})",
          (int)Folder.FolderTypes.cSearch);
      }

      var canSeeManagementCabinetFolders = licenseInformation.ManagementCabinetsDemoLicensed || licenseInformation.ManagementCabinetsLicensed;

      if (canSeeManagementCabinetFolders == false)
      {
        cSearchRestriction += string.Format(" AND (ISNULL(Folders.foldertype, 0) != {0})",
          (int)Folder.FolderTypes.ManagementCabinet);
      }

      
      // Recursive CTE: the anchor row set holds the direct child folders of @parentId, and the
      // recursive part adds every folder beneath them. The cSearch and management cabinet
      // restriction in {1} applies only to the anchor, so it hides just those folder types that
      // sit directly under the given node. Deleted nodes are filtered in both the anchor and the
      // recursive part.
      List<Folder> subFolders = handler.ReadFromRawSql(string.Format(@"with x as
            (
              select Id,parentid, Name, nodetype,DisplayIndex,BinnedBy,BinnedDate, FolderType,[Description] from Node
              join Folders on Folders.nodeId = Id  where parentid = @parentId and nodetype={0} and Node.deleted is null {1}
              union all
              select Node.Id,Node.parentid,Node.Name, Node.nodetype,Node.DisplayIndex,Node.BinnedBy,Node.BinnedDate, f.FolderType, f.[Description] from Node 
              inner join Folders f on f.nodeId = Node.Id
              inner join x on node.parentid=x.id 
               where node.deleted is null
            )
            select * from x
            order by parentid, Name", (int)NodeTypes.Folder, cSearchRestriction),
            new { parentId = nodeId });
      folders.AddRange(subFolders);
      return folders;
    }

    /// <summary>
    /// The CTE gathers every non-deleted folder under folderParentId. The outer query then returns
    /// the parent folders of links whose target is the dossier, limited to folders in that set that
    /// have the allowed type or no type. The parent folder's own columns plus FolderType and
    /// Description are mapped into Folder objects.
    /// </summary>
    public List<Folder> GetFoldersForADossier(long dossierNodeId, long folderParentId)
    {
      var folders = new List<Folder>();
      List<Folder> subFolders = handler.ReadFromRawSql(@"with x as
            (
              select Id, parentid, Name, nodetype, DisplayIndex, BinnedBy, BinnedDate, FolderType,[Description] from Node
              join Folders on Folders.nodeId = Id

              where parentid = @folderParentId and nodetype = 3 and Node.deleted is null
              union all
              select Node.Id, Node.parentid, Node.Name, Node.nodetype, Node.DisplayIndex, Node.BinnedBy, Node.BinnedDate, f.FolderType, f.[Description] from Node
                inner join Folders f on f.nodeId = Node.Id
                inner join x on node.parentid = x.id
              where node.deleted is null
            )
            select parentnode.*, Folders.FolderType, folders.[Description]
            from links
              join node on nodeid = node.id
              join node parentnode on node.parentid = parentnode.id and parentnode.nodetype = 3
                and parentnode.id in (select id from x where FolderType = 3 or FolderType is null)
                and targetid = @dossierNodeId
              join Folders on
                Folders.nodeId = parentnode.id",
            new { folderParentId, dossierNodeId });
      folders.AddRange(subFolders);
      return folders;
    }

    /// <summary>
    /// Neither the moved folder nor the destination may be a cSearch or management cabinet folder.
    /// </summary>
    public Folder MoveFolder(long folderNodeId, long newParentNodeId, string newName)
    {
      logger.DebugFormat("Moving folder {0} to nodeId {1}", folderNodeId, newParentNodeId);

      var folder = Get(folderNodeId, true);
      if (folder == null)
        throw new UpdatedByAnotherUserException("Unable to find node: " + folderNodeId);

      if (folder.Type == Folder.FolderTypes.cSearch || folder.Type == Folder.FolderTypes.ManagementCabinet)
        throw new ValidationException(_("The folder '{0}' cannot be moved.", folder.Name));

      var destinationFolder = Get(newParentNodeId, false);
      if (destinationFolder == null)
        throw new UpdatedByAnotherUserException("Unable to find destination node: " + newParentNodeId);
      if (destinationFolder.Type == Folder.FolderTypes.cSearch || destinationFolder.Type == Folder.FolderTypes.ManagementCabinet)
        throw new NonCriticalServerException(_("The folder {0} can't contains folders", destinationFolder.Name));

      // Prevents cycles. If folder A has a child B, moving A under B would make B its own
      // ancestor, so IsDecendantOf(B, A) rejects the move.
      if (TreeHandler.IsDecendantOf(newParentNodeId, folderNodeId))
        throw new ValidationException(_("The folder '{0}' cannot be moved to folder {1}.", folder.Name, destinationFolder.Name));

      // An empty or null name keeps the current name. The folder is re-read after the move so the
      // result shows the new parent and name.
      if (String.IsNullOrEmpty(newName))
        newName = folder.Name;

      NodeHandler.MoveNode(folderNodeId, newParentNodeId, newName, CurrentUserInfo);

      return Get(folderNodeId, false);
    }

    /// <summary>
    /// Only links are carried over, and this method creates no subfolders. With deleteSourceLinks,
    /// the source's link nodes are moved into the new folder. Otherwise each link target gets a new
    /// link in the new folder.
    /// </summary>
    public Folder CopyFolder(long sourceNodeId, long destinationNodeId, string foldername, string description, bool deleteSourceLinks, XmlDocument layoutSettings)
    {
      logger.DebugFormat("Copying folder {0} to nodeId {1}", sourceNodeId, destinationNodeId);

      var sourceFolder = Get(sourceNodeId, false);
      if (sourceFolder == null)
        throw new UpdatedByAnotherUserException("Unable to find source node: " + sourceNodeId);

      // Only a null name gets the localized "Copy of" default; an empty string is passed on
      // unchanged.
      string newFolderName = (foldername == null) ? _("Copy of {0}", sourceFolder.Name) : foldername;

      var destinationFolder = Get(destinationNodeId, false);
      if (destinationFolder == null)
        throw new UpdatedByAnotherUserException("Unable to find destination node: " + destinationNodeId);
      if (destinationFolder.Type == Folder.FolderTypes.cSearch || destinationFolder.Type == Folder.FolderTypes.ManagementCabinet)
      {
        throw new ValidationException(_("You cannot copy to the folder '{0}'.", destinationFolder.Name));
      }
      // Create checks the destination again unless told not to, and it writes grid settings only
      // when layoutSettings is given.
      var folder = Create(destinationNodeId, newFolderName, description, layoutSettings);

      if (deleteSourceLinks)
      {
        // Rebuild accessroots etterpå
        const string reparentNodeQuery = @"update node set parentid=@newParentId where parentId=@oldParentId  and nodetype=12
                       exec SetNodeAccessLookup @newparentId, 0";
        // This local DBHandler hides the field with the same name for the rest of the block.
        var handler = new DBHandler();
        SqlCommand command = handler.BuildCommand(reparentNodeQuery);
        command.Parameters.AddWithValue("@newparentId", folder.NodeId);
        command.Parameters.AddWithValue("@oldparentId", sourceFolder.NodeId);
        handler.ExecuteNonQuery(command);
      }
      else
      {
        LinkHandler linkHandler = new LinkHandler();
        // Per-link access updates and preview are switched off while the links are created; one
        // SetNodeAccessLookup on the new folder afterwards rebuilds access for all of them.
        linkHandler.DisableNodeAccessOnUpdates = true;
        linkHandler.DisableNodeAccessPreviewOnCreate = true;
        var ids = new List<long>();
        var links = linkHandler.GetParentLinks(sourceNodeId);
        links.ForEach(l => ids.Add(l.TargetId));

        linkHandler.CreateLinks(folder.NodeId, ids);
        AccessHandler.SetNodeAccessLookup(folder.NodeId, NodeAccess.AccessDimensions.DMSAccess, true, null);
      }

      return folder;
    }

    public void DeleteLinksFromFolder(long folderNodeId, List<long> nodeIds)
    {
      // Get throws when the folder is missing, so no links are deleted for a folder that no longer
      // exists.
      var sourceFolder = Get(folderNodeId, false);
      if (sourceFolder == null)
        throw new UpdatedByAnotherUserException("Unable to find source node: " + folderNodeId);

      var linkHandler = new LinkHandler();
      linkHandler.DeleteLinks(folderNodeId, nodeIds);
    }

    public bool Exists(string folderName, long parentNodeId)
    {
      // Unlike GetFolderByName, this condition does not exclude deleted nodes or other node types,
      // so any matching row counts.
      const string whereClause = "parentId = @parentNodeId and name = @folderName";
      var paramz = new Dictionary<string, object>();
      paramz["@parentNodeId"] = parentNodeId;
      paramz["@folderName"] = folderName;

      return handler.ExistsWhere(whereClause, paramz) > 0;
    }

    /// <summary>
    /// Gets a folder by a name directly under a given parent folder.
    /// Single level down. 
    /// </summary>
    /// <param name="folderName">The folder name to look for</param>
    /// <param name="parentNodeId">The parent node</param>
    /// <returns>The requested folder if found, else null</returns>
    public Folder GetFolderByName(string folderName, long parentNodeId)
    {
      // Any non-deleted node type with the name is matched through the Folder read; when several
      // match, the first returned is used.
      const string whereClause = "node.parentId = @parentNodeId and node.name = @folderName and node.Deleted is null";
      var paramz = new Dictionary<string, object>();
      paramz["@parentNodeId"] = parentNodeId;
      paramz["@folderName"] = folderName;

      var folders = handler.Read(whereClause, paramz);

      return folders.FirstOrDefault();
    }

    public void ExportDossiersToFolder(ExportDossiersFolderArgs args)
    {
      // The destination must be the user's one personal-root child of the requested type;
      // GetFolderByType throws if there are several.
      Folder destinationFolder = GetFolderByType(args.FolderType);

      // If this happens then something is wrong as the user should have gotten a cSearch folder at the very first time.
      if (destinationFolder == null || destinationFolder.NodeId == 0)
        throw new ArgumentException(string.Format("No {0} folder found for user with staffId: {1}", args.FolderType, CurrentUserInfo.StaffId));

      LinkHandler linkHandler = new LinkHandler();
      linkHandler.DisableNodeAccessOnUpdates = true;
      // Preview on create is suppressed only when replacing the contents; then a single access
      // lookup rebuild runs at the end. Without Override, no rebuild runs here.
      linkHandler.DisableNodeAccessPreviewOnCreate = args.Override;

      // With Override, the folder's existing links are removed first, so the folder ends up
      // holding exactly the exported dossiers.
      if (args.Override)
        linkHandler.DeleteAllLinksInFolder(destinationFolder.NodeId);

      linkHandler.CreateLinks(destinationFolder.NodeId, args.DossierInfo.Select(d => d.NodeId).ToList());

      if (linkHandler.DisableNodeAccessPreviewOnCreate)
        AccessHandler.SetNodeAccessLookup(destinationFolder.NodeId, NodeAccess.AccessDimensions.DMSAccess, true, null);
    }
  }
}
