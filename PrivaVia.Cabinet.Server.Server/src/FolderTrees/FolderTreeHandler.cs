/*
 * Keeps a per-case tree of folders, and the links that place dossiers in those folders, in two
 * tables. CaseDossierFolder stores each folder twice over: as a parent pointer
 * (CaseDossierFolder_Id, where 0 marks a top-level folder) and as nested-set bounds (LeftValue,
 * RightValue). Every insert, delete and move rewrites those bounds with range updates so each
 * subtree stays a contiguous interval. Write methods first compare the caller's lastUpdated with
 * GetLastUpdated, rejecting stale callers. After writing, they log through LogDB and raise
 * CaseDossiersFolderChangedDomainEvent. Reading the tree walks one preorder result set
 * recursively, using the shared pos cursor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.FolderTrees.CaseDossiers;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Case.DomainEvents;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.ErrorHandling;
using PrivaVia.Castle;

using PrivaVia.Utility;
using PrivaVia.Functional;
using static PrivaVia.Utility.StringExtensions.StringExtensions;

#nullable enable
namespace PrivaVia.Cabinet.Server.Server.FolderTrees
{
    /// <summary>
    /// Each instance creates its own DBHandler and CaseHandler, and holds the mutable pos cursor
    /// used while building a folder structure.
    /// </summary>
    public class FolderTreeHandler
    {
        /// <summary>
        /// Localization delegate that produces the user-facing validation messages thrown below.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private DBHandler _dbHandler;
        private CaseHandler _caseHandler;
        /// <summary>
        /// Resolved from the container on every access; CurrentUserInfo goes through it each time a
        /// log entry is written.
        /// </summary>
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;

        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        public FolderTreeHandler()
        {
            _dbHandler = new();
            _caseHandler = new();
        }

        /// <summary>
        /// Succeeds only when the folder's F2Case_Id equals the parentId of the dossier's row in
        /// the node table. So the folder and the dossier must belong to the same case.
        /// </summary>
        private void ValidateThatDossierIsOnFoldersCase(long dossierNodeId, long folderId)
        {
            var sql = @"SELECT 1 from CaseDossierFolder  
                       WHERE CaseDossierFolder.Id = @folderId
                         AND F2Case_Id = (select parentId from node dossiernode where id=@dossierNodeId)
                     ";
            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@dossierNodeId", dossierNodeId);
            cmd.Parameters.AddWithValue("@folderId", folderId);
            var data = _dbHandler.ExecuteScalar(cmd) ;
            // No row means the folder is missing, the dossier node is missing, or the two belong
            // to different cases; all three give the same ArgumentException.
            if (data == null || data == DBNull.Value)
            {
                throw new ArgumentException(
                    "Attempt to move a dossier to a folder that belong to another case than the dossier belongs to");
            }
        }
        
        /// <summary>
        /// Returns only dossiers linked directly to the folder, not those in its subfolders. The
        /// result is empty when the folder is not part of the given case.
        /// </summary>
        public List<long> GetDossierNodeIdsInFolder(long caseNodeId, long folderId)
        {
            var sql = @"SELECT F2Dossier_Id from CaseDossierFolder JOIN CaseDossierFolderFile on CaseDossierFolderFile.CaseDossierFolder_Id = CaseDossierFolder.Id where CaseDossierFolder.F2Case_Id = @caseId  AND CaseDossierFolder.Id = @folderId";
            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@caseId", caseNodeId);
            cmd.Parameters.AddWithValue("@folderId", folderId);
            List<long> dossierIds = new();
            foreach (DataRow row in _dbHandler.SqlQuery(cmd).Tables[0].Rows)
            {
                dossierIds.Add((long)row["F2Dossier_Id"]);
            }

            return dossierIds;
        }

        /// <summary>
        /// Matches a folder title at any depth in the case, compared under the database collation;
        /// it does not look at the parent.
        /// </summary>
        public bool ExistCaseDossiersFolderByTitle(long caseId, string folderTitle)
        {
            var sql = @"SELECT Id from CaseDossierFolder where CaseDossierFolder.F2Case_Id = @caseId  AND Title = @folderTitle";
            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@caseId", caseId);
            cmd.Parameters.AddWithValue("@folderTitle", folderTitle);
            DataRowCollection row = _dbHandler.SqlQuery(cmd).Tables[0].Rows;
            return row.Count > 0;
        }

        /// <summary>
        /// Returns the Id of the first matching row, or null when no folder matches. With no ORDER
        /// BY, which row comes first is not fixed when several folders share the title.
        /// </summary>
        public long? GetCaseDossiersFolderIdByTitle(long caseId, string folderTitle, long? parent = default)
        {
            var sql = @"SELECT Id from CaseDossierFolder where CaseDossierFolder.F2Case_Id = @caseId  AND Title = @folderTitle";
            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@caseId", caseId);
            cmd.Parameters.AddWithValue("@folderTitle", folderTitle);

            if (parent.HasValue)
            {
                // The filter is added after BuildCommand has already taken the original text, so
                // CommandText must be set again. Passing 0 as parent restricts the match to
                // top-level folders.
                sql += " and CaseDossierFolder_Id = @parentId ";
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@parentId", parent); 
            }

            DataRowCollection row = _dbHandler.SqlQuery(cmd).Tables[0].Rows;
            if (row.Count > 0)
            {
                var r = row[0];
                return r["Id"] == DBNull.Value ? null : (long)r["Id"];
            }

            return default;
        }

        /// <summary>
        /// LastUpdated is read before the rows, so it gives the caller the timestamp to send back
        /// on later writes. Folders stays unset when the case has no folders.
        /// </summary>
        public CaseFoldersDTO GetCaseDossiersFolderStructure(long caseId, bool includeDossier)
        {
            CaseFoldersDTO folderList = new CaseFoldersDTO();
            folderList.LastUpdated = GetLastUpdated(caseId);
            List<CaseDossiersFolderItem> folders = new List<CaseDossiersFolderItem>();

            // Joins each folder to the top-level folder whose interval contains its LeftValue, so
            // each folder under a top-level folder appears once. The left join yields one row per
            // linked dossier, or a single row with null file columns for an empty folder. Ordering
            // by LeftValue gives preorder and keeps a folder's rows next to each other.
            var sql =
                $@"SELECT 
                CurrentFolder.Id AS FolderId, 
                CurrentFolder.Title AS FolderTitle, 
                CurrentFolder.CaseDossierFolder_Id AS ParentFolderId, 
                FolderFile.Id AS FileId, 
                FolderFile.F2Dossier_Id AS DossierId 
               FROM 
                CaseDossierFolder AS CurrentFolder 
               JOIN 
                CaseDossierFolder AS Parent ON CurrentFolder.LeftValue BETWEEN parent.LeftValue AND parent.RightValue AND CurrentFolder.F2Case_Id = @caseId
               LEFT JOIN
                CaseDossierFolderFile AS FolderFile ON FolderFile.CaseDossierFolder_Id = CurrentFolder.id
               WHERE
                Parent.Id in (Select Id from CaseDossierFolder where F2Case_Id = @caseId and CaseDossierFolder_Id = 0)
                ORDER BY CurrentFolder.LeftValue 
                    ";
            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@caseId", caseId);
            
            DataRowCollection rows = _dbHandler.SqlQuery(cmd).Tables[0].Rows;

            if (rows.Count > 0)
            {
                // pos must be reset before each walk because the recursion advances it as shared
                // state. Its value, 0, is then passed as parentId, which matches top-level folders
                // whose ParentFolderId is 0.
                pos = 0;
                folderList.Folders = BuildFolderStructure(rows, pos, includeDossier);
            }

            return folderList;
        }

        /// <summary>
        /// Index of the next unread row in the result set. GetFilesInFolder and
        /// BuildFolderStructure both read and advance it, so one instance must not build two
        /// structures at once.
        /// </summary>
        private int pos = 0;

        /// <summary>
        /// Consumes the consecutive rows of currentFolderId that carry a dossier and returns one
        /// file item per row. It stops at the first row that belongs to another folder or has no
        /// dossier.
        /// </summary>
        private List<CaseDossiersFolderItem> GetFilesInFolder(DataRowCollection resultSet, long currentFolderId, bool includeDossier)
        {
            List<CaseDossiersFolderItem> files = new List<CaseDossiersFolderItem>();

            while (pos < resultSet.Count)
            {
                DataRow resultRow = resultSet[pos];
                long? parentId = resultRow["ParentFolderId"] != DBNull.Value ? (long?)resultRow["ParentFolderId"] : null;
                string folderName = (string)resultRow["FolderTitle"];
                long folderId = (long)resultRow["FolderId"];
                long? fileId = resultRow["FileId"] != DBNull.Value ? (long?)resultRow["FileId"] : null;
                long? dossierId = resultRow["DossierId"] != DBNull.Value ? (long?)resultRow["DossierId"] : null;

                // A row with a null DossierId is the single row of an empty folder, so it is not
                // treated as a file.
                if (currentFolderId == folderId && dossierId != null)
                {
                    CaseDossiersFile f = null;
                    // With includeDossier, each file costs one extra F2DossierHandler read;
                    // otherwise only the dossier id is stored.
                    if(includeDossier)
                        f = new CaseDossiersFile(fileId.Value, folderId, new F2DossierHandler().Read(dossierId.Value, false));
                    else
                        f = new CaseDossiersFile(fileId.Value, folderId, dossierId.Value);
                    
                    files.Add(f);
                    pos++;
                }
                else
                {
                    // An empty folder's own row is skipped here so the caller does not see it
                    // again. When files were added, the folder's rows are already consumed and the
                    // current row is left for the caller.
                    if(files.Count == 0)
                        pos++;
                    //pos is the position of the next element that we need to add, we do not increment it because we did not add an element that we may want to add to anther folder in the tree
                    return files;
                }
            }

            if(files.Count == 0)
                pos++;
            return files;
        }
        
        /// <summary>
        /// Builds the children of parentId from pos onward, stopping at the first row whose parent
        /// differs so an outer call can take it. Example with rows A(id 1, parent 0, two files),
        /// B(id 2, parent 1, empty), C(id 3, parent 0, empty): A's two rows go to its files (pos
        /// 2). The nested call for parent 1 takes B (pos 3) and stops at C. The root loop then
        /// takes C, giving [A[files, B], C].
        /// </summary>
        private List<CaseDossiersFolderItem> BuildFolderStructure(DataRowCollection resultSet, long? parentId, bool includeDossier)
        {
            List<CaseDossiersFolderItem> children = new List<CaseDossiersFolderItem>();

            while (pos < resultSet.Count)
            {
                DataRow resultRow = resultSet[pos];
                long? parentFolderId = resultRow["ParentFolderId"] != DBNull.Value ? (long?)resultRow["ParentFolderId"] : null;
                string folderName = (string)resultRow["FolderTitle"];
                long folderId = (long)resultRow["FolderId"];
                long? dossierId = resultRow["DossierId"] != DBNull.Value ? (long?)resultRow["DossierId"] : null;

                // Both sides are long?, so two nulls compare as equal.
                if (parentFolderId == parentId)
                {
                    List<CaseDossiersFolderItem> folderChildren = new List<CaseDossiersFolderItem>();
                    // Files are added before subfolders. Only the folder list returned from this
                    // method is sorted; file items keep query order.
                    folderChildren.AddRange(GetFilesInFolder(resultSet, folderId, includeDossier));
                    folderChildren.AddRange(BuildFolderStructure(resultSet, folderId, includeDossier));
                    
                    CaseDossiersFolder folder = new CaseDossiersFolder(folderId, parentFolderId, folderName, folderChildren);
                    children.Add(folder);

                }
                else
                { 
                    //pos is not being incremented because this row will be added to another parent folder
                    return children.Apply(SortFolders).ToList();
                }

            }
            
            return children.Apply(SortFolders).ToList();
            
        }

        /// <summary>
        /// Orders items by the PadNumbers form of their Name instead of the raw string.
        /// </summary>
        private IEnumerable<CaseDossiersFolderItem> SortFolders(IEnumerable<CaseDossiersFolderItem> folders)
        {
            return folders.OrderBy(folderItem => folderItem.Name.PadNumbers());
        }

        /// <summary>
        /// Appends the new folder as the last child of folder.ParentId, which must not be null; 0
        /// means the top level. Returns the new Id, or -1 if no row is found at the expected
        /// LeftValue.
        /// </summary>
        public long AddCaseDossierFolder(long caseId, CaseDossiersFolder folder, DateTime lastUpdated)
        {
            // Optimistic check: a stored timestamp later than the one the caller read means
            // someone else changed the tree; equal timestamps pass.
            if (GetLastUpdated(caseId) > lastUpdated)
                throw new UpdatedByAnotherUserException();

            _caseHandler.Read(caseId, true);
            // For ParentId 0, GetFolderValues returns a virtual root whose RightValue is one past
            // the largest top-level RightValue (1 when the case has no folders). New folders
            // therefore land after every existing top-level folder.
            FolderValues parentValue = GetFolderValues(caseId, folder.ParentId.Value);
            // The new folder takes (parentRight, parentRight+1); every bound at or after it shifts
            // by 2. Example: parent (2,5) with child (3,4) and a later folder (6,9). The new
            // folder is (5,6), the parent becomes (2,7) and the later folder becomes (8,11).
            var sql = @"UPDATE CaseDossierFolder SET RightValue = RightValue + 2 WHERE F2Case_Id = @caseId AND RightValue >= @leftValue; 
                        UPDATE CaseDossierFolder SET LeftValue = LeftValue + 2 WHERE F2Case_Id = @caseId AND LeftValue >= @rightValue; 
                        INSERT INTO CaseDossierFolder(Title, F2Case_Id, LeftValue, RightValue, CaseDossierFolder_Id) VALUES(@title, @caseId, @leftValue, @rightValue, @parentFolderId)";
            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@title", folder.Name);
            cmd.Parameters.AddWithValue("@caseId", caseId);
            cmd.Parameters.AddWithValue("@leftValue", parentValue.RightValue);
            cmd.Parameters.AddWithValue("@rightValue", parentValue.RightValue + 1);
            cmd.Parameters.AddWithValue("@parentFolderId", folder.ParentId);
            cmd.ExecuteNonQuery();

            CaseDossiersFolderChangedDomainEvent dEvent = new CaseDossiersFolderChangedDomainEvent(caseId);
            PrivaVia.Utility.DomainEvents.Raise(dEvent);
            
            LogDB.WriteCaseFolderCaseCreated(CurrentUserInfo, caseId, folder.Name);
            
            // The new folder's LeftValue is the parent's old RightValue, and no other folder of
            // the case holds that LeftValue after the shift, so this finds its Id.
            return GetFolderId(caseId, parentValue.RightValue);
        }

        /// <summary>
        /// Returns -1 when no folder of the case has this LeftValue.
        /// </summary>
        private long GetFolderId(long caseId, int leftValue)
        {
            var sql = "SELECT Id FROM CaseDossierFolder WHERE F2Case_Id = @caseId AND LeftValue = @leftValue";
            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@caseId", caseId);
            cmd.Parameters.AddWithValue("@leftValue", leftValue);
            DataRowCollection rowCollection = _dbHandler.SqlQuery(cmd).Tables[0].Rows;

            return rowCollection.Count == 0 ? -1 : (long)rowCollection[0]["Id"];
        }

        /// <summary>
        /// Removes the folder, all its subfolders and their dossier links, then closes the gap in
        /// the nested-set bounds.
        /// </summary>
        public void DeleteCaseDossierFolder(long caseId, long folderId, DateTime lastUpdated)
        {
            if (GetLastUpdated(caseId) > lastUpdated)
                throw new UpdatedByAnotherUserException();

            _caseHandler.Read(caseId, true);
            FolderValues folderValue = GetFolderValues(caseId, folderId);
            // A folder that is not found (or not exactly one row) is ignored without error.
            if(folderValue == null)
                return;

            List<FolderValues> subFoldersValues = new List<FolderValues>();
            // Subfolder ids and titles are read before the delete, because they are needed for the
            // link delete and for the log entries, and the rows are gone afterwards.
            var subFolderIds = GetSubFolderIds(caseId, folderValue.LeftValue, folderValue.RightValue);
            StringBuilder foldersToDelete = new StringBuilder();
            foldersToDelete.Append(folderId);
            foreach (long folder in subFolderIds)
            {
                foldersToDelete.Append($", {folder.ToString()}");
                subFoldersValues.Add(GetFolderValues(caseId, folder));
            }
            
            // The id list is built from long values, so it holds only digits and commas. Width is
            // right-left+1. Example: deleting (2,7) gives width 6, so a later folder (8,9) becomes
            // (2,3) and an enclosing (1,10) becomes (1,4).
            string sql =
                "DELETE FROM CaseDossierFolderFile where CaseDossierFolder_Id IN (" + foldersToDelete.ToString() + ");" +
                "DELETE FROM CaseDossierFolder WHERE F2Case_Id = @caseId AND LeftValue >= @leftValue AND RightValue <= @rightValue;" +
                "UPDATE CaseDossierFolder SET RightValue = RightValue - @folderTreeWidth WHERE F2Case_Id = @caseId AND RightValue >= @rightValue;" +
                "UPDATE CaseDossierFolder SET LeftValue = LeftValue - @folderTreeWidth WHERE F2Case_Id = @caseId AND LeftValue > @rightValue;";

            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@caseId", caseId);
            cmd.Parameters.AddWithValue("@folderId", folderId);
            cmd.Parameters.AddWithValue("@folderTreeWidth", folderValue.RightValue - folderValue.LeftValue + 1);
            cmd.Parameters.AddWithValue("@leftValue", folderValue.LeftValue);
            cmd.Parameters.AddWithValue("@rightValue", folderValue.RightValue);
            cmd.ExecuteNonQuery();

            // One log entry is written for the folder itself, then one for each subfolder.
            LogDB.WriteDeleteCaseFolder(CurrentUserInfo, caseId, folderValue.Title);
            foreach (var folder in subFoldersValues)
                LogDB.WriteDeleteCaseFolder(CurrentUserInfo, caseId, folder.Title);

            CaseDossiersFolderChangedDomainEvent dEvent = new CaseDossiersFolderChangedDomainEvent(caseId);
            PrivaVia.Utility.DomainEvents.Raise(dEvent);
        }

        /// <summary>
        /// The strict comparisons exclude the folder itself and return every descendant at any
        /// depth.
        /// </summary>
        private List<long> GetSubFolderIds(long caseId, int left, int right)
        {
            List<long> folderIds = new List<long>();

            var sql = "SELECT Id FROM CaseDossierFolder WHERE F2Case_Id = @caseId AND LeftValue > @leftValue AND RightValue < @rightValue";
            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@caseId", caseId);
            cmd.Parameters.AddWithValue("@leftValue", left);
            cmd.Parameters.AddWithValue("@rightValue", right);
            DataRowCollection rows = _dbHandler.SqlQuery(cmd).Tables[0].Rows;
            foreach (DataRow row in rows)
            {
                folderIds.Add((long)row["Id"]);
            }

            return folderIds;
        }
        
        /// <summary>
        /// Only the title changes, so the bounds and event handling stay as they are. Blank titles
        /// and titles over 255 characters are rejected before any database access.
        /// </summary>
        public void UpdateFolderTitle(long caseId, long folderId, string title, DateTime lastUpdated)
        {
            if (GetLastUpdated(caseId) > lastUpdated)
                throw new UpdatedByAnotherUserException();

            if (string.IsNullOrWhiteSpace(title))
                throw new ValidationException(_("The folder must have a title."));

            if (title.Length > 255)
                throw new ValidationException(_("The folder title is too long."));

            // The old title is read first so the log can record both names; a missing folder
            // returns without error.
            FolderValues folderValue = GetFolderValues(caseId, folderId);
            if(folderValue == null)
                return;

            var sql = "UPDATE CaseDossierFolder SET Title = @title WHERE Id = @folderId; ";

            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@folderId", folderId);
            cmd.Parameters.AddWithValue("@title", title);

            cmd.ExecuteNonQuery();

            LogDB.WriteRenameCaseFolder(CurrentUserInfo, caseId, folderValue.Title, title);
            
            CaseDossiersFolderChangedDomainEvent dEvent = new CaseDossiersFolderChangedDomainEvent(caseId);
            PrivaVia.Utility.DomainEvents.Raise(dEvent);
        }

        /// <summary>
        /// Moves a folder with its whole subtree to become the last child of newParentId (0 means
        /// the top level), keeping the nested-set bounds consistent.
        /// </summary>
        public void MoveCaseDossierFolder(long caseId, long folderId, long newParentId, DateTime lastUpdated)
        {
            if (GetLastUpdated(caseId) > lastUpdated)
                throw new UpdatedByAnotherUserException();

            _caseHandler.Read(caseId, true);
            FolderValues folderValue = GetFolderValues(caseId, folderId);
            // A caseId of 0 skips this check; the later comparison of the two folders' case ids
            // still applies.
            if (caseId != 0 && caseId != folderValue.CaseNodeId)
                throw new ValidationException(_("Cannot move case folder from one case to another"));

            // Moving onto itself, or to the parent it already has, changes nothing and raises no
            // event.
            if(folderId == newParentId || folderValue.ParentId == newParentId)
                return;
            
            // The old parent's values are used only for its title in the log; for a top-level
            // folder this is the virtual root titled "Case dossiers".
            FolderValues oldParentValue = GetFolderValues(caseId, folderValue.ParentId.Value);
            FolderValues newParentValue = GetFolderValues(caseId, newParentId);
            if (newParentValue.CaseNodeId != folderValue.CaseNodeId)
                throw new ValidationException(_("Cannot move case folder from one case to another"));

            // A new parent strictly inside the folder's interval is a descendant, which would make
            // the tree cyclic.
            if (newParentValue.LeftValue > folderValue.LeftValue && newParentValue.RightValue < folderValue.RightValue)
                throw new ValidationException(_("You may not put the folder under itself"));
            
            //The idea with this SQL: https://www.sqlteam.com/articles/working-with-the-nested-sets-mode
            string sql = "UPDATE CaseDossierFolder SET LeftValue=-LeftValue, RightValue=-RightValue WHERE LeftValue>=@leftValue AND LeftValue<=@rightValue AND F2Case_Id = @caseId; " +
                         "UPDATE CaseDossierFolder SET RightValue = RightValue - @TreeWidth WHERE RightValue >= @rightValue AND F2Case_Id = @caseId; " +
                         "UPDATE CaseDossierFolder SET LeftValue = LeftValue - @TreeWidth WHERE LeftValue > @rightValue AND F2Case_Id = @caseId; " +
                         "UPDATE CaseDossierFolder SET RightValue = RightValue + @TreeWidth WHERE RightValue >= @newParentRight AND F2Case_Id = @caseId; " +
                         "UPDATE CaseDossierFolder SET LeftValue = LeftValue + @TreeWidth WHERE LeftValue > @newParentRight AND F2Case_Id = @caseId; " +
                         "UPDATE CaseDossierFolder SET LeftValue=-LeftValue + (@newParentRight-@leftValue), RightValue=-RightValue + (@newParentRight-@leftValue) WHERE LeftValue < 0 AND F2Case_Id = @caseId; " +
                         "UPDATE CaseDossierFolder SET CaseDossierFolder_Id = @parentFolderId WHERE Id = @folderId";

            // The SQL runs in five steps. The subtree is negated to set it aside, and the gap it
            // leaves is closed. A gap of the tree width is then opened at the new parent's right
            // edge. The subtree is brought back by flipping the sign and shifting, so its root's
            // LeftValue becomes newParentRight. Finally the parent pointer is updated. This relies
            // on stored bounds never being negative outside this statement.
            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@caseId", caseId);
            int treeWidth = folderValue.RightValue - folderValue.LeftValue + 1;
            // The new parent's bounds are read before the gap closes. A parent to the right, or an
            // ancestor, loses treeWidth in that step, so its right edge is adjusted here. Example:
            // A(1,2), B(3,6) holding C(4,5); moving C under A gives width 2 and newParentRight 2.
            // B becomes (3,4), then A(1,4) and B(5,6), and C becomes (2,3).
            if (newParentValue.RightValue < folderValue.RightValue)
            {
                cmd.Parameters.AddWithValue("@newParentLeft", newParentValue.LeftValue);
                cmd.Parameters.AddWithValue("@newParentRight", newParentValue.RightValue);
            }
            else
            {
                cmd.Parameters.AddWithValue("@newParentLeft", newParentValue.LeftValue - treeWidth);
                cmd.Parameters.AddWithValue("@newParentRight", newParentValue.RightValue - treeWidth);
            }
            cmd.Parameters.AddWithValue("@rightValue", folderValue.RightValue);
            cmd.Parameters.AddWithValue("@leftValue", folderValue.LeftValue);
            cmd.Parameters.AddWithValue("@TreeWidth", treeWidth);
            cmd.Parameters.AddWithValue("@parentFolderId", newParentId);
            cmd.Parameters.AddWithValue("@folderId", folderId);
            cmd.ExecuteNonQuery();
            
            // Logged with titles only, not ids.
            LogDB.WriteCaseFolderMoved(CurrentUserInfo, caseId, folderValue.Title, oldParentValue.Title, newParentValue.Title);
            
            CaseDossiersFolderChangedDomainEvent dEvent = new CaseDossiersFolderChangedDomainEvent(caseId);
            PrivaVia.Utility.DomainEvents.Raise(dEvent);
        }

        /// <summary>
        /// Here id is the target folder id; parentId only fills the file object and is not used by
        /// the overload it calls.
        /// </summary>
        public long AddFileToFolder(long caseId, long id, long? parentId, long dossierNodeId, DateTime lastUpdated, bool checkLastUpdated = true)
        {
           return AddFileToFolder(caseId, id, new CaseDossiersFile(0, parentId, dossierNodeId), lastUpdated, checkLastUpdated);
        }
        
        /// <summary>
        /// Places a dossier in at most one folder: any existing link is removed before the new one
        /// is added. A folderId of 0 only removes the link. Returns the new link's Id, or 0 when
        /// nothing was inserted.
        /// </summary>
        public long AddFileToFolder(long caseId, long folderId, CaseDossiersFile file, DateTime lastUpdated, bool checkLastUpdated = true)
        {
            if (checkLastUpdated)
            {
                if (GetLastUpdated(caseId) > lastUpdated)
                    throw new UpdatedByAnotherUserException();
            }

            // The case check runs before the old link is removed, so a rejected move leaves the
            // existing link in place.
            if (folderId != 0)
            {
                ValidateThatDossierIsOnFoldersCase(file.DossierNodeId, folderId);
            }
            
            //Delete previous row.
            DeleteEntry(file.DossierNodeId);

            //Insert
            if (folderId != 0)
            {
                //We only insert if we have set a folder
                var sql = "INSERT INTO CaseDossierFolderFile (CaseDossierFolder_Id, F2Dossier_Id) VALUES (@folderId, @dossierId)";
                // Writes the new link row after DeleteEntry has removed any previous link for this
                // dossier.
                var cmd = _dbHandler.BuildCommand(sql);
                cmd.Parameters.AddWithValue("@folderId", folderId);
                cmd.Parameters.AddWithValue("@dossierId", file.DossierNodeId);
                cmd.ExecuteNonQuery();
            }

            // With checkLastUpdated false (the batch path), no event is raised here; the caller
            // raises one at the end.
            if (checkLastUpdated)
            {
                CaseDossiersFolderChangedDomainEvent dEvent = new CaseDossiersFolderChangedDomainEvent(caseId);
                PrivaVia.Utility.DomainEvents.Raise(dEvent);
            }
            
            //We have to get the file id
            return GetFileId(folderId, file.DossierNodeId);
        }

        /// <summary>
        /// Removes every link of the dossier, whatever the folder. UPDLOCK and HOLDLOCK ask SQL
        /// Server for update locks held until the enclosing transaction ends.
        /// </summary>
        private void DeleteEntry(long dossierNodeId)
        {
            //Check if we have an entry that we need to delete
            var sql = "Delete from CaseDossierFolderFile WITH (UPDLOCK, HOLDLOCK) where F2Dossier_Id=@dossierId";
            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@dossierId", dossierNodeId);
            cmd.ExecuteNonQuery();
            
        }

        /// <summary>
        /// Checks the timestamp once for the whole batch, then links each dossier without a
        /// per-item check or event. The returned ids follow the order of dossiersIds.
        /// </summary>
        public long[] AddFilesToFolder(long caseId, long folderId, List<long> dossiersIds, DateTime lastUpdated)
        {
            if (GetLastUpdated(caseId) > lastUpdated)
                throw new UpdatedByAnotherUserException();
            
            long[] added = new long[dossiersIds.Count];

            int i = 0;
            foreach (long dossierId in dossiersIds)
                added[i++] = AddFileToFolder(caseId, folderId, null, dossierId, lastUpdated, checkLastUpdated:false);
            
            //Verify that each dossier only exist in one case folder
            {
                // Scans the whole link table, not just this case, after all inserts have run. Any
                // dossier linked more than once makes the call throw, while the rows already
                // written remain.
                var q = @"SELECT [F2Dossier_Id],
  COUNT(*) FROM [CaseDossierFolderFile]
  GROUP BY [F2Dossier_Id]
  HAVING COUNT(*) > 1";
                var result = _dbHandler.SqlQuery(q);
                var dupesDetected = result.Tables[0].Rows.Count > 0;
                if (dupesDetected)
                {
                    throw new NonCriticalServerException(_("Operation resulted in dossier being in more than a single case folder"));
                }
            }

            
            CaseDossiersFolderChangedDomainEvent dEvent = new CaseDossiersFolderChangedDomainEvent(caseId);
            PrivaVia.Utility.DomainEvents.Raise(dEvent);
            
            return added;
        }

        /// <summary>
        /// Removes the dossier's links only when they point to a folder of the given case; the
        /// event is raised even if nothing was deleted.
        /// </summary>
        public void DeleteDossierFileFromCase(long caseId, long dossierId, DateTime lastUpdated)
        {
            if (GetLastUpdated(caseId) > lastUpdated)
                throw new UpdatedByAnotherUserException();

            var sql = "DELETE FROM CaseDossierFolderFile WHERE Id IN (SELECT FolderFile.Id FROM CaseDossierFolder AS CurrentFolder LEFT JOIN CaseDossierFolderFile AS FolderFile ON FolderFile.CaseDossierFolder_Id = CurrentFolder.id WHERE F2Case_Id = @caseId and F2Dossier_Id = @dossierId)";
            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@caseId", caseId);
            cmd.Parameters.AddWithValue("@dossierId", dossierId);
            cmd.ExecuteNonQuery();
            
            CaseDossiersFolderChangedDomainEvent dEvent = new CaseDossiersFolderChangedDomainEvent(caseId);
            PrivaVia.Utility.DomainEvents.Raise(dEvent);
        }

        /// <summary>
        /// Returns 0 when there is no link, for example after AddFileToFolder with folderId 0.
        /// </summary>
        private long GetFileId(long folderId, long dossierId)
        {
            var sql = "SELECT Id FROM CaseDossierFolderFile WHERE CaseDossierFolder_Id = @folderId AND F2Dossier_Id = @dossierId";
            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@folderId", folderId);
            cmd.Parameters.AddWithValue("@dossierId", dossierId);
            DataRowCollection rowCollection = _dbHandler.SqlQuery(cmd).Tables[0].Rows;

            return rowCollection.Count == 0 ? 0 : (long)rowCollection[0]["Id"];
        }
        
        /// <summary>
        /// Snapshot of one folder row, or of the virtual root, as read by GetFolderValues; its
        /// values are not refreshed after later updates.
        /// </summary>
        class FolderValues
        {
            public string Title { get; set; }
            public long? ParentId { get; set; }
            public int LeftValue { get; set; }
            public int RightValue { get; set; }
            public long? CaseNodeId { get; set; }

            public FolderValues(string title, long? parentId, int leftValue, int rightValue, long? caseNodeId)
            {
                Title = title;
                ParentId = parentId;
                LeftValue = leftValue;
                RightValue = rightValue;
                CaseNodeId = caseNodeId;
            }
        }

        /// <summary>
        /// Returns the folder's title, parent, bounds and case, or null unless exactly one row
        /// matches. Id 0 yields the virtual root that encloses all top-level folders of the case.
        /// </summary>
        private FolderValues GetFolderValues(long caseId, long folderId)
        {
            var sql = "";
            // The virtual root spans from 0 to one past the largest top-level RightValue. Example:
            // top-level folders (1,4) and (5,6) give a root of (0,7).
            if (folderId == 0)
                sql = "SELECT null as Title, null AS ParentFolderId, 0 AS LeftValue, MAX(RightValue)+1 AS RightValue, F2Case_Id AS CaseNodeId FROM CaseDossierFolder WHERE CaseDossierFolder_Id = 0 AND F2Case_Id = @caseId GROUP BY F2Case_Id";
            else
                sql = "SELECT Title, CaseDossierFolder_Id AS ParentFolderId, LeftValue AS LeftValue, RightValue AS RightValue, F2Case_Id AS CaseNodeId  FROM CaseDossierFolder WHERE Id = @folderId";

            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@folderId", folderId);
            cmd.Parameters.AddWithValue("@caseId", caseId);
            DataRowCollection rowCollection = _dbHandler.SqlQuery(cmd).Tables[0].Rows;

            // A case with no folders gets the root (0,1), so its first folder becomes (1,2). This
            // path leaves the title null.
            if(rowCollection.Count == 0 && folderId == 0)
                return new FolderValues(null, null, 0, 1, caseId);
            
            if(rowCollection.Count != 1)
                return null;
            
            DataRow r = rowCollection[0];
            
            string title = null;
            // The root title is localized, not read from the database.
            if (folderId == 0)
                title = _("Case dossiers");
            else
                title = (string)r["Title"];
            
            int leftValue = (int)r["LeftValue"];
            // A null RightValue falls back to 1.
            int rightValue = r["RightValue"] != DBNull.Value ? (int)r["RightValue"] : 1;
            long? parentId = r["ParentFolderId"] != DBNull.Value ? (long?)r["ParentFolderId"] : null;
            long? caseNodeId = r["CaseNodeId"] != DBNull.Value ? (long?)r["CaseNodeId"] : null;

            return new FolderValues(title, parentId, leftValue, rightValue, caseNodeId);
        }

        /// <summary>
        /// Only parentFolder.FolderItems in memory is searched by exact name, not the database. A
        /// created folder is not appended to that list, and it is placed under parentFolder.Id.
        /// </summary>
        public CaseDossiersFolder FindOrCreateFolderWithName(long caseId, CaseDossiersFolder parentFolder, string name, DateTime lastUpdated)
        {
            var folder = parentFolder.FolderItems.OfType<CaseDossiersFolder>().FirstOrDefault(f => f.Name == name);
            if (folder == null)
            {
                // -1 and 0 are placeholders; ParentId is set on the next line and Id after the
                // insert.
                folder = new CaseDossiersFolder(-1, 0, name, new List<CaseDossiersFolderItem>());
                folder.ParentId = parentFolder.Id;
                long id = AddCaseDossierFolder(caseId, folder, lastUpdated);
                folder.Id = id;
            }

            return folder;
        }
        
        /// <summary>
        /// The timestamp every write compares against. A recorded CaseFolderList change wins;
        /// otherwise the case's own LastUpdated is used, and DateTime.MinValue if the case cannot
        /// be read.
        /// </summary>
        public DateTime GetLastUpdated(long caseNodeId)
        {
            //First, check if the folderlist has been changed recently
            var lastChanged = new NodeChangedHandler().GetLastChanged(caseNodeId, "CaseFolderList");
            if (lastChanged!=null)
                return lastChanged.Value;
            
            //No folder structure has been registered yet, check last updated on node instead
            var c = _caseHandler.Read(caseNodeId, false);
            if (c != null)
                return c.LastUpdated;
            
            // With MinValue, any lastUpdated a caller sends passes the check.
            return DateTime.MinValue;
        }

        /// <summary>
        /// Returns the first linked folder, or null if the dossier is in no folder; AddFileToFolder
        /// keeps at most one link per dossier.
        /// </summary>
        public long? GetCaseFolderIdContainingDossier(long dossierNodeId)
        {
            var sql = "SELECT CaseDossierFolder_Id from CaseDossierFolderFile WHERE F2Dossier_Id = @dossierNodeId";
            var cmd = _dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@dossierNodeId", dossierNodeId);
            DataRowCollection rowCollection = _dbHandler.SqlQuery(cmd).Tables[0].Rows;
            return rowCollection.Count > 0 ? (long?) rowCollection[0]["CaseDossierFolder_Id"] : null;
        }
    }

}
