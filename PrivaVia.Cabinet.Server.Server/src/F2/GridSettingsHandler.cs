/*
 * Stores, reads and deletes grid layout rows, and tells kinds of rows apart by two columns. A row
 * with a user's docId and an object id is that user's layout for the object. A row with
 * associatedObjectId '0' is a standard layout: the user's own when docId is set, the global one
 * when docId is null. Reads and most deletes go through a generic handler built over this class;
 * one delete runs raw SQL. UpdateOrCreateGridSettings is the main write path: it drops personal
 * rows that only repeat the standard that applies, creates a row when none matches, and otherwise
 * updates it unless the incoming timestamp is older.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.GridSettings;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;

using log4net;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public class GridSettingsHandler : NotificationReceiver
    {
        private enum LayoutType
        {
            Personal = 0,
            Standard = 1,
            PersonalOrStandard = 2,
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(GridSettingsHandler));

        private readonly EsdhUserInfo UserInfo;
        private readonly GenericHandler<GridSettings> Handler;

        /// <summary>
        /// Resolves the current user from the container; the second constructor lets callers pass
        /// the user in directly.
        /// </summary>
        public GridSettingsHandler() : this(ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
        {
        }

        public GridSettingsHandler(EsdhUserInfo userInfo)
        {
            UserInfo = userInfo;
            Handler = new GenericHandler<GridSettings>(this);
        }

        public GridSettings Get(long id)
        {
            return Handler.Get(id);
        }

        private GridSettings GetGridSettings(LayoutType layoutType, string gridName, string associatedObjectId, int? docId = null)
        {
            var grid = @"    gridName = @gridName 
                       and associatedObjectId = @associatedObjectId";
            switch (layoutType)
            {
                case LayoutType.Personal:
                    grid += " and GridSettings.docId = @docId";
                    break;
                case LayoutType.Standard:
                    grid += " and GridSettings.docId is null";
                    break;
                case LayoutType.PersonalOrStandard:
                    grid += " and (GridSettings.docId is null or GridSettings.docId = @docId)";
                    break;
            }

            var param = new Dictionary<string, object>
            {
                {"@docId", docId ?? UserHandler.GetUserId(UserInfo)},
                {"@gridName", gridName},
                {"@associatedObjectId", associatedObjectId}
            };

            var result = Handler.Read(grid, param, 1, "docId desc");
            if (result == null || result.Count == 0)
            {
                Logger.Debug("No gridlayouts found");
                return null;
            }

            return result[0];
        }

        public void DeletePersonalGridSettings(string gridName, string associatedObjectId)
        {
            // The "@docId IS NOT null" condition makes the statement delete nothing when the bound
            // user id is NULL, so rows with a null docId are never matched.
            string sql = @"
         DELETE FROM gridsettings
            WHERE docid=@docId AND @docId IS NOT null
              AND gridName             = @gridName
              AND associatedObjectId   = @associatedObjectId";

            var db = new DBHandler();
            SqlCommand cmd = db.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@docId", UserHandler.GetUserId(UserInfo));
            cmd.Parameters.AddWithValue("@gridName", gridName);
            cmd.Parameters.AddWithValue("@associatedObjectId", associatedObjectId);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Returns standard rows tied to an object (null docId, non-null associatedObjectId),
        /// including the global '0' rows. With a timestamp, only rows whose LastUpdated is strictly
        /// later are returned.
        /// </summary>
        public List<GridSettings> GetSystemStandardGridSettings(DateTime? latestGridSettingsLastUpdated = null)
        {
            return latestGridSettingsLastUpdated != null ? Handler.Read("docId is null and associatedObjectId is not null and LastUpdated > @param1", latestGridSettingsLastUpdated.Value)
                                                         : Handler.Read("docId is null and associatedObjectId is not null");
        }

        /// <summary>
        /// associatedObjectId '0' marks the user's own standard layout, so passing false returns
        /// only the user's per-object layouts.
        /// </summary>
        public List<GridSettings> GetAllGridSettingsFromUser(int docId, bool includeUsersStandardGridSettings = true)
        {
            string filter = "docId = @docId";
            if (!includeUsersStandardGridSettings)
                filter += " and associatedObjectId <> '0'";
            return Handler.Read(filter, new
            {
                docId
            });
        }

        public List<GridSettings> GetGridSettingsFromUser(string gridName, string associatedObjectId, int docId)
        {
            string filter = "gridName = @gridName AND associatedObjectId = @associatedObjectId AND docId = @docId";
            return Handler.Read(filter, new
            {
                gridName,
                associatedObjectId,
                docId
            });
        }

        /// <summary>
        /// The global standard for a grid is the null-docId row with associatedObjectId '0';
        /// FirstOrDefault gives null when there is none.
        /// </summary>
        private GridSettings GetGlobalStandardGridSettings(string gridName)
        {
            return Handler.Read("gridName = @param1 AND docId IS NULL AND associatedObjectId = '0'", gridName).FirstOrDefault();
        }

        /// <summary>
        /// The user's own standard for a grid is the row with that docId and associatedObjectId
        /// '0'; null when the user has none.
        /// </summary>
        private GridSettings GetPersonalStandardGridSettings(string gridName, int docId)
        {
            return Handler.Read("gridName = @param1 AND docId = @param2 AND associatedObjectId = '0'", gridName, docId).FirstOrDefault();
        }

        /// <summary>
        /// Removes every row of the current user for this grid, across all associated objects,
        /// including the user's standard.
        /// </summary>
        public void DeleteGridSettingByGridName(string gridName)
        {
            string filter = "docId = @docId and gridName = @gridName";
            var param = new Dictionary<string, object>
            {
                {"@gridName", gridName},
                {"@docId", UserHandler.GetUserId(UserInfo)},
            };
            Handler.Delete(filter, param);
        }

        /// <summary>
        /// First deletes the user's row for this object, then the user's standard row ('0') for the
        /// same grid; the user's rows for other objects are kept.
        /// </summary>
        public void DeletePersonalAndUserStandardGridSettings(string gridName, string associatedObjectId)
        {
            DeletePersonalGridSettings(gridName, associatedObjectId);
            string filter = "docId = @docId and gridName = @gridName and associatedObjectId = '0'";
            var param = new Dictionary<string, object>
            {
                {"@gridName", gridName},
                {"@docId", UserHandler.GetUserId(UserInfo)},
            };
            Handler.Delete(filter, param);
        }

        public void DeleteGlobalStandardGridSettings(string gridName)
        {
            // Without the LayoutAdministrator privilege the call returns silently and deletes
            // nothing.
            if (!UserInfo.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.LayoutAdministrator))
                return;
            string filter = "docId is null and gridName = @gridName and associatedObjectId = '0'";
            var param = new Dictionary<string, object>
            {
                {"@gridName", gridName},
            };
            Handler.Delete(filter, param);
        }

        public void DeleteGridSettingsForFolder(long folderNodeId)
        {
            DeleteWhereAssociatedObjectIdEndsWithOneOfThese(TreeIdHelper.GetFolderAssociatedObjectIdLike(folderNodeId));
        }

        public void DeleteGridSettingsForSavedSearch(long savedSearchId)
        {
            DeleteWhereAssociatedObjectIdEndsWithOneOfThese(TreeIdHelper.GetSavedSearchAssociatedObjectIdLike(savedSearchId));
        }

        public void DeleteGridSettingsForMeeting(long meetingId)
        {
            DeleteWhereAssociatedObjectIdEndsWithOneOfThese(TreeIdHelper.GetMeetingAssociatedObjectIdLike(meetingId));
        }

        public void DeleteGridSettingsForMeetingForum(long meetingForumId)
        {
            DeleteWhereAssociatedObjectIdEndsWithOneOfThese(TreeIdHelper.GetMeetingForumAssociatedObjectIdLike(meetingForumId));
        }

        private void DeleteWhereAssociatedObjectIdEndsWithOneOfThese(params string[] texts)
        {
            string where = "";
            var parameters = new Dictionary<string, dynamic>();

            foreach (var (text, i) in texts.WithIndex())
            {
                parameters.Add($"@associatedObjectId{i}", "%" + text);
                where += $"associatedObjectId like @associatedObjectId{i}";
                if (i + 1 < texts.Length)
                    where += " or ";
            }

            var numberOfRows = Handler.Delete(where, parameters);
            Logger.Debug($"Found and deleted {numberOfRows} GridSettings with associatedObjectId ending in one of the following: {string.Join(", ", texts)}");
        }

        public void DeleteFromWhereClause(string where, int docId)
        {
            Handler.Delete(where, docId);
        }

        public void UpdateOrCreateGridSettingsForUser(SaveGridSettingsArgs args)
        {
            // A null or empty payload gives null layout settings instead of being decompressed.
            var layoutSettings = args.SerializedAndCompressedLayoutSettings is { Length: > 0 }
                ? args.SerializedAndCompressedLayoutSettings.Decompress()
                : null;

            // Id 0 and the current user's id make this a personal row. LastUpdated comes from
            // args, so UpdateOrCreateGridSettings can discard the write when the stored row is
            // newer.
            var gridSettingsForUser = new GridSettings(0L, UserHandler.GetUserId(UserInfo), args.GridName, layoutSettings, args.AutoGrouping, args.ShowGrouping, args.AssociatedObjectId) { LastUpdated = args.LastUpdated };

            // The bool result is ignored here.
            UpdateOrCreateGridSettings(gridSettingsForUser);
        }

        /// <summary>
        /// Returns false when nothing is stored. That happens when AssociatedObjectId is missing,
        /// or when the layout equals the standard that applies; in that case the user's existing
        /// row for the object is deleted. Otherwise it returns true, also when a stale write is
        /// skipped.
        /// </summary>
        public bool UpdateOrCreateGridSettings(GridSettings gridSettings, bool forAllUsers = false)
        {
            if (gridSettings.AssociatedObjectId == null)
            {
                Logger.Warn($"Gridsettings with name '{gridSettings.GridName}' did not provide an AssociatedObjectId and therefore was not saved!");
                return false;
            }

            // forAllUsers only takes effect for a LayoutAdministrator; for anyone else the write
            // is treated as personal.
            var layoutType = forAllUsers && UserInfo.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.LayoutAdministrator) ? LayoutType.Standard : LayoutType.Personal;
            var docId = gridSettings.DocId ?? UserHandler.GetUserId(UserInfo);

            // A personal layout equal to the user's own standard is redundant. The check against
            // the global standard runs only when the user has no standard of their own.
            if (gridSettings.IsPersonalNonStandard())
            {
                var personalStandardGridSettings = GetPersonalStandardGridSettings(gridSettings.GridName, docId);
                if (personalStandardGridSettings != null && gridSettings.LayoutSettings == personalStandardGridSettings.LayoutSettings)
                {
                    Logger.Debug($"GridSettings for grid: '{gridSettings.GridName}' with associatedObjectId: '{gridSettings.AssociatedObjectId}' was not saved, as LayoutSettings are the same as the users personal standard");
                    DeletePersonalGridSettings(gridSettings.GridName, gridSettings.AssociatedObjectId);
                    return false;
                }

                var globalStandardGridSettings = GetGlobalStandardGridSettings(gridSettings.GridName);
                if (personalStandardGridSettings == null && globalStandardGridSettings != null && gridSettings.LayoutSettings == globalStandardGridSettings.LayoutSettings)
                {
                    Logger.Debug($"GridSettings for grid: '{gridSettings.GridName}' with associatedObjectId: '{gridSettings.AssociatedObjectId}' was not saved, as LayoutSettings are the same as the global standard");
                    DeletePersonalGridSettings(gridSettings.GridName, gridSettings.AssociatedObjectId);
                    return false;
                }
            }
            else if (gridSettings.IsPersonalStandard())
            {
                var globalStandardGridSettings = GetGlobalStandardGridSettings(gridSettings.GridName);
                if (globalStandardGridSettings != null && gridSettings.LayoutSettings == globalStandardGridSettings.LayoutSettings)
                {
                    Logger.Debug($"GridSettings for grid: '{gridSettings.GridName}' with associatedObjectId: '{gridSettings.AssociatedObjectId}' was not saved, as LayoutSettings are the same as the global standard");
                    DeletePersonalGridSettings(gridSettings.GridName, gridSettings.AssociatedObjectId);
                    return false;
                }
            }

            // With Standard the lookup finds the null-docId row for this grid and object; with
            // Personal it finds the row for docId.
            var existingGridSettings = GetGridSettings(layoutType, gridSettings.GridName, gridSettings.AssociatedObjectId, docId);
            if (existingGridSettings == null)
            {
                // Passing the Standard flag makes CreateGridSettings store a null docId.
                CreateGridSettings(gridSettings, layoutType == LayoutType.Standard, docId);
                return true;
            }

            // Nullable.Compare orders null before any value, so an incoming null LastUpdated
            // against a stored timestamp counts as older and is skipped. Example: incoming 10:00
            // against stored 10:05 compares below 0, so nothing is written and true is returned.
            // Equal timestamps go on to the update.
            if (Nullable.Compare(gridSettings.LastUpdated, existingGridSettings.LastUpdated) < 0)
                return true;

            // Copying Id and DocId makes the update hit the existing row, whatever values the
            // caller sent.
            gridSettings.Id = existingGridSettings.Id;
            gridSettings.DocId = existingGridSettings.DocId;
            Update(gridSettings);
            return true;
        }

        /// <summary>
        /// Creates two rows for objectId with a null docId, named "DossierGrid" and "CaseGrid".
        /// Both share the same layout XML (null when layoutSettings is null) and the current time,
        /// and both are returned as DTOs. The inserts run inside ConvertDuplicateKeyViolation.
        /// </summary>
        public CaseDossierGridSettings CreateNewDefaultGridSettings(System.Xml.XmlDocument layoutSettings, string objectId, bool autoGrouping = false, bool showGrouping = false)
        {
            return Handler.ConvertDuplicateKeyViolation(() =>
            {
                Logger.Debug($"Creating new default gridsettings for object {objectId}");

                var gridSettings = new CaseDossierGridSettings();

                var dossierSettings = new GridSettings(docId: null, gridName: "DossierGrid", layoutSettings: layoutSettings?.OuterXml, autoGrouping, showGrouping, objectId, DateTimeUtility.GetPrivaViaNow());
                Handler.Create(dossierSettings);
                gridSettings.DossierSettings = dossierSettings.ToDTO;

                var caseSettings = new GridSettings(docId: null, gridName: "CaseGrid", layoutSettings: layoutSettings?.OuterXml, autoGrouping, showGrouping, objectId, DateTimeUtility.GetPrivaViaNow());
                Handler.Create(caseSettings);
                gridSettings.CaseSettings = caseSettings.ToDTO;

                return gridSettings;
            });
        }

        /// <summary>
        /// The conditional binds looser than ??, so forAllUsers gives a null docId; otherwise the
        /// docId is the given one or, failing that, the current user's id.
        /// UpdateOrCreateGridSettings sets forAllUsers only for administrators. LastUpdated is
        /// overwritten with the current time, and the id returned by the insert is stored back on
        /// the object.
        /// </summary>
        public void CreateGridSettings(GridSettings newGridSettings, bool forAllUsers = false, int? docId = null)
        {
            Handler.ConvertDuplicateKeyViolation(() =>
            {
                newGridSettings.DocId = forAllUsers ? null : docId ?? UserHandler.GetUserId(UserInfo);
                newGridSettings.LastUpdated = DateTimeUtility.GetPrivaViaNow();
                newGridSettings.Id = (long)Handler.Create(newGridSettings);
            });
        }

        /// <summary>
        /// Stamps LastUpdated with the current time before writing, so the stored timestamp is the
        /// server's, not the caller's.
        /// </summary>
        private void Update(GridSettings gridSettings)
        {
            Handler.ConvertDuplicateKeyViolation(() =>
            {
                gridSettings.LastUpdated = DateTimeUtility.GetPrivaViaNow();
                Handler.Update(gridSettings);
            });
        }
    }
}
