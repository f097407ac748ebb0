/*
 * Stores and reads links between a task guide instance's item and dossier nodes, one row per item
 * key, dossier node and optional extension row. Writes go through the nested AssignedDossier row
 * type and SimpleHandler, while callers receive AssignedDossierDTO rows read through DtoHandler
 * with the same filters. Save and Delete both run the case lock check first and then add, update
 * or remove rows. Each added or removed row writes a case log entry carrying the task guide item's
 * title. CreateAssignedDossierViewItem combines one link with its dossier and the current user's
 * read access to build a display item.
 */
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.Utility;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement {


    public class AssignedDossierService
    {
        /// <summary>
        /// Localizes the titles shown for deleted or inaccessible dossiers in
        /// CreateAssignedDossierViewItem; it is static, so all instances share it.
        /// </summary>
        protected static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(AssignedDossierService));

        /// <summary>
        /// Resolved from the container on every access, and CurrentUserInformation and
        /// CurrentUserInfo walk that chain again each time they are read.
        /// </summary>
        public ICurrentUserService CurrentUserService { get => PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); }
        private ICurrentUserInformation CurrentUserInformation { get => CurrentUserService.Context; }
        private EsdhUserInfo CurrentUserInfo { get => CurrentUserInformation.CurrentUserInfo; }

        /// <summary>
        /// Each service instance holds its own NodeLockService, which only CheckCaseLock uses.
        /// </summary>
        readonly NodeLockService lockService = new NodeLockService();

        /// <summary>
        /// Created on first use; every insert, update and delete goes through it, since those work
        /// on the nested AssignedDossier row type rather than the DTO.
        /// </summary>
        protected GenericHandler<AssignedDossier> SimpleHandler
        {
            get
            {
                if (_simpleHandler == null)
                    _simpleHandler = new GenericHandler<AssignedDossier>();

                return _simpleHandler;
            }
        }

        GenericHandler<AssignedDossier> _simpleHandler = null;

        /// <summary>
        /// Created on first use; serves the reads that hand AssignedDossierDTO rows to callers.
        /// </summary>
        protected GenericHandler<AssignedDossierDTO> DtoHandler
        {
            get
            {
                if (_dtoHandler == null)
                    _dtoHandler = new GenericHandler<AssignedDossierDTO>();

                return _dtoHandler;
            }
        }

        GenericHandler<AssignedDossierDTO> _dtoHandler = null;

        /// <summary>
        /// Adds or updates one link. A missing row is created, a row with a different AssignedAs is
        /// updated, and a matching row is left alone with no write and no log entry. For example,
        /// with a stored Link row, a call passing Ask is turned into Link, matches, and changes
        /// nothing.
        /// </summary>
        public void Save(long caseNodeId, long taskGuideId, long taskGuideInstanceId, string itemKey, long nodeId, AssignAsEnum assignedAs,
            Guid? extensionRowId)
        {
            CheckCaseLock(caseNodeId);

            ValidateAssignedAs(ref assignedAs);
            // This lookup takes at most one row ordered by Id for this document, so another nodeId
            // on the same item and extension row adds a row, and the same one only updates AssignedAs.
            var rows = extensionRowId == null
                ? SimpleHandler.Read("TaskGuideInstance_Id = @taskGuideInstanceId and ItemKey = @itemKey and NodeId = @nodeId and ExtensionRowId is null",
                    new { taskGuideInstanceId, itemKey, nodeId }, 1, "Id")
                : SimpleHandler.Read("TaskGuideInstance_Id = @taskGuideInstanceId and ItemKey = @itemKey and NodeId = @nodeId and ExtensionRowId = @extensionRowId",
                    new { taskGuideInstanceId, itemKey, nodeId, extensionRowId }, 1, "Id");

            // The null-conditional covers a null result as well as an empty list, and either one
            // leads to the insert branch.
            var found = rows?.FirstOrDefault();
            if (found == null)
            {
                // Only the insert path writes the added-dossier log entry; an AssignedAs change is
                // saved without one.
                Save(caseNodeId, taskGuideId, new AssignedDossier()
                {
                    TaskGuideInstance_Id = taskGuideInstanceId,
                    ItemKey = itemKey,
                    NodeId = nodeId,
                    AssignedAs = assignedAs,
                    ExtensionRowId = extensionRowId
                });
            }
            else if (found.AssignedAs != assignedAs)
            {
                found.AssignedAs = assignedAs;
                Update(found);
            }
        }

        /// <summary>
        /// Returns the single matching link. Zero matches and more than one both log an error and
        /// return null, so callers can't tell those cases apart from the result.
        /// </summary>
        public AssignedDossierDTO GetAssignedDossier(long taskGuideInstanceId, string itemKey, long nodeId, Guid? extensionRowId)
        {
            var found = Read(taskGuideInstanceId, itemKey, nodeId, extensionRowId, DtoHandler);

            if (found == null || found.Count == 0)
                Logger.ErrorFormat($"Could not find assigned dossier for TaskGuideInstance_Id = {taskGuideInstanceId} and ItemKey = {itemKey} and NodeId = {nodeId} and ExtensionRowId = {extensionRowId?.ToString() ?? "<null>"}");
            else if (found.Count > 1)
                Logger.ErrorFormat($"Found duplicate assigned dossier for TaskGuideInstance_Id = {taskGuideInstanceId} and ItemKey = {itemKey} and NodeId = {nodeId} and ExtensionRowId = {extensionRowId?.ToString() ?? "<null>"}");
            else
                return found[0];

            return null;
        }

        /// <summary>
        /// Returns every link for the item across all dossier nodes, with and without an extension
        /// row, since ExtensionRowId is not part of this filter.
        /// </summary>
        public List<AssignedDossierDTO> GetAssignedDossiers(long taskGuideInstanceId, string itemKey)
        {
            return DtoHandler.Read("TaskGuideInstance_Id = @taskGuideInstanceId and ItemKey = @itemKey", new { taskGuideInstanceId, itemKey });
        }

        public List<AssignedDossierDTO> GetAllAssignedDossiersForTaskGuide(long taskGuideInstanceId)
        {
            return DtoHandler.Read("TaskGuideInstance_Id = @taskGuideInstanceId", new { taskGuideInstanceId });
        }

        /// <summary>
        /// Removes every row matching the item, node and extension row, so duplicates are cleared
        /// too. Each deleted row writes its own removal log entry, and when nothing matches, an
        /// error is only logged and nothing is thrown.
        /// </summary>
        public void Delete(long caseNodeId, long taskGuideId, long taskGuideInstanceId, string itemKey, long nodeId, Guid? extensionRowId)
        {
            CheckCaseLock(caseNodeId);

            var found = Read(taskGuideInstanceId, itemKey, nodeId, extensionRowId, SimpleHandler);

            if (found == null || found.Count == 0)
                Logger.ErrorFormat($"Delete failed. Could not find assigned dossier for TaskGuideInstance_Id = {taskGuideInstanceId} and ItemKey = {itemKey} and NodeId = {nodeId} and ExtensionRowId = {extensionRowId?.ToString() ?? "<null>"}");
            else
            {
                if (found.Count > 1)
                    Logger.ErrorFormat($"Found duplicate assigned dossier for TaskGuideInstance_Id = {taskGuideInstanceId} and ItemKey = {itemKey} and NodeId = {nodeId} and ExtensionRowId = {extensionRowId?.ToString() ?? "<null>"}. Deleting all.");

                foreach (var item in found)
                {
                    SimpleHandler.Delete(item);
                    LogRemovedAssignedDossier(caseNodeId, taskGuideId, itemKey, nodeId);
                }
            }
        }


        /// <summary>
        /// Covers three cases. If no dossier is read back, the item gets a Deleted dossier title.
        /// If the current staff member can't read it, the item gets a limited title plus its
        /// number, reply ids and last updater. Otherwise every detail field is filled.
        /// </summary>
        public MatterTaskAssignedDossierViewItem CreateAssignedDossierViewItem(long assignedDossierNodeId, long taskGuideInstanceId, string itemKey,
            Guid? extensionRowId, Server.F2.F2SimpleDossierDerivedHandler dossierHandlerWithoutReadAccessChecks)
        {
            var dossierHandler = new F2DossierHandler();

            // Read through the handler passed in, with false as its second argument; the current
            // staff member's read access is checked separately further down.
            var dossier = dossierHandlerWithoutReadAccessChecks.Read(assignedDossierNodeId, false);

            // GetAssignedDossier returns null on a missing or duplicate link, in which case
            // AssignedAs below falls back to Link.
            var assignedDossier = GetAssignedDossier(taskGuideInstanceId, itemKey, assignedDossierNodeId, extensionRowId);

            var item = new MatterTaskAssignedDossierViewItem
            {
                NodeId = assignedDossierNodeId,
                IsActiveDossier = false,
                ExtensionRowId = extensionRowId,
                AssignedAs = assignedDossier?.AssignedAs ?? AssignAsEnum.Link
            };

            if (dossier == null)
            {
                item.Title = _("Deleted dossier");
                item.NoAccessToDossier = true;
            } else
            {
                // Document number and reply dossier ids are set before the access check, so they
                // also reach users without read access.
                item.DocumentNumber = dossier.DocumentNumber;
                item.ReplyDossierIds = new F2SimpleDossierHandler().GetReplyDossierNodeIdsForDossierOrderedByLatest(dossier.NodeId);

                if (AccessHandler.AccessRightRead(dossier.NodeId, CurrentUserInfo.StaffId))
                {
                    item.CreatedDate = dossier.CreatedDate;
                    item.IsArchived = dossier.Archived.GetValueOrDefault();
                    item.LastUpdatedByName = dossier.LastUpdatedByUserName;
                    item.LastUpdatedDate = dossier.LastUpdated;
                    item.SentDate = dossier.MailSendDate;
                    item.Title = dossier.Title;
                }
                else
                {
                    item.LastUpdatedByName = dossier.LastUpdatedByUserName;
                    item.Title = _("Dossier without access");
                    item.NoAccessToDossier = true;
                }
            }

            return item;
        }

        /// <summary>
        /// Inserts the row first, then logs the addition using the row's ItemKey and NodeId.
        /// </summary>
        private void Save(long caseNodeId, long taskGuideId, AssignedDossier assignedDossier)
        {
            SimpleHandler.Create(assignedDossier);

            LogAddedAssignedDossier(caseNodeId, taskGuideId, assignedDossier.ItemKey, assignedDossier.NodeId);
        }

        private void Update(AssignedDossier assignedDossier)
        {
            SimpleHandler.Update(assignedDossier);
        }

        /// <summary>
        /// Shared lookup for both row types. A null extension row id needs the is null form,
        /// because an SQL comparison with = NULL matches no rows.
        /// </summary>
        private List<T> Read<T>(long taskGuideInstanceId, string itemKey, long nodeId, Guid? extensionRowId, GenericHandler<T> handler) 
            where T : new()
        {
            List<T> found;
            if (extensionRowId == null)
                found = handler.Read("TaskGuideInstance_Id = @taskGuideInstanceId and ItemKey = @itemKey and NodeId = @nodeId and ExtensionRowId is null",
                    new { taskGuideInstanceId, itemKey, nodeId });
            else
                found = handler.Read("TaskGuideInstance_Id = @taskGuideInstanceId and ItemKey = @itemKey and NodeId = @nodeId and ExtensionRowId = @extensionRowId",
                    new { taskGuideInstanceId, itemKey, nodeId, extensionRowId });

            return found;
        }

        /// <summary>
        /// Ask is never stored: the ref parameter replaces it with Link and a warning is logged,
        /// all before Save looks anything up.
        /// </summary>
        private void ValidateAssignedAs(ref AssignAsEnum assignedAs)
        {
            if (assignedAs == AssignAsEnum.Ask)
            {
                Logger.Warn("Illegal value for AssignedAs. Value 'Ask' should not be persisted (will be auto corrected).");
                assignedAs = AssignAsEnum.Link;
            }
        }

        private void CheckCaseLock(long caseNodeId)
        {
            lockService.AssertNotLocked(caseNodeId);
        }

        /// <summary>
        /// Row type mapped to the TaskGuideAssignedDossier relation; the database assigns Id on
        /// insert.
        /// </summary>
        [Relation("TaskGuideAssignedDossier")]
        protected class AssignedDossier
        {
            [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
            public long Id { get; set; }
            public long TaskGuideInstance_Id { get; set; }
            public string ItemKey { get; set; }
            public long NodeId { get; set; }
            public AssignAsEnum AssignedAs { get; set; }
            public Guid? ExtensionRowId { get; set; }
        }


        /// <summary>
        /// Writes a case log entry naming the task guide item by its title, then archives the
        /// detail with no old value and the dossier node id as the new value.
        /// </summary>
        private void LogAddedAssignedDossier(long caseNodeId, long taskGuideId, string itemKey, long attachedDossierNodeId)
        {
            EsdhUserInfo user = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

            TaskGuideItemHandler taskGuideItemHandler = new TaskGuideItemHandler();
            var taskGuideItemTitle = taskGuideItemHandler.GetFromItemKey(taskGuideId, itemKey).Title;

            long? logId = LogDB.WriteAddedAssignedDossierToTask(user, caseNodeId, taskGuideItemTitle);

            LogDB.ArchiveLogDetails(logId, GenericHandler<AssignedDossier>.GetRelationName(typeof(AssignedDossier)), "Id", null, attachedDossierNodeId.ToString());
        }


        private void LogRemovedAssignedDossier(long caseNodeId, long taskGuideId, string itemKey, long assignedDossierNodeId)
        {
            EsdhUserInfo user = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

            TaskGuideItemHandler taskGuideItemHandler = new TaskGuideItemHandler();
            var taskGuideItemTitle = taskGuideItemHandler.GetFromItemKey(taskGuideId, itemKey).Title;

            // Here the node id is the old value and null the new one, which records the link's
            // removal.
            long? logId = LogDB.WriteRemovedAssignedDossierFromTask(user, caseNodeId, taskGuideItemTitle);

            LogDB.ArchiveLogDetails(logId, GenericHandler<AssignedDossier>.GetRelationName(typeof(AssignedDossier)), "Id", assignedDossierNodeId.ToString(), null);
        }
    }
}
