/*
 * Reads the stored progress of a mass or batch operation and its per-item rows, and turns them
 * into DTOs for callers. It also records an item that has been replayed. The operation row comes
 * from StatusHandler and the item rows come from ItemsStatusHandler. CaseService supplies case
 * numbers for items that have no stored display id. When items are listed, replay arguments stored
 * as XML plus a type name are turned back into objects. After a replayed item runs,
 * HandleReplayItemExecuted clears its replay data and raises the parent operation's success count
 * and result text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.MassOperationsStatus;
using log4net;
using System.Xml.Serialization;
using System.IO;

namespace PrivaVia.Cabinet.Server.Server.MassOperationsStatus
{
    public class MassOperationService
    {        
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MassOperationService));
        private static readonly PrivaVia.Utility.LocalizeFormatDelegate _ = PrivaVia.Utility.FileLocalizer.Default.Localize;

        private CaseService CaseService { get; set; }

        private MassOperationsStatusHandler StatusHandler { get; set; }

        private MassoperationItemsStatusHandler ItemsStatusHandler { get; set; }

        /// <summary>
        /// Each service instance creates its own three handlers; none is passed in.
        /// </summary>
        public MassOperationService()
		{
            CaseService = new CaseService();
            StatusHandler = new MassOperationsStatusHandler();
            ItemsStatusHandler = new MassoperationItemsStatusHandler();
		}

        /// <summary>
        /// onlyGetCommitted chooses between the committed read and the handler's uncommitted-status
        /// read. A missing row is not treated as an error: the caller gets a DTO with only Id and
        /// NoStatusFound set.
        /// </summary>
        public MassOperationsStatusDTO GetMassOperationsStatus(long id, bool onlyGetCommitted)
        {
            // Works also for batch operations
            var item = onlyGetCommitted ? StatusHandler.Get(id) : StatusHandler.GetUncomittedStatus(id);
            if (item == null)
            {
                Logger.Warn($"MassOperationsStatus with id='{id}' not found.");
                return new MassOperationsStatusDTO { Id = id, NoStatusFound = true };
            }

            Logger.DebugFormat("Status for MassOperation '{0}' - {1} of {2} completed - IsFinished: {3}", item.Id, item.ItemNumber, item.ItemsCount, item.EndTime.HasValue);

            // Replayable items are looked up only once EndTime is set. A running operation
            // therefore always reports false and makes no item query.
            var hasReplayableItems = item.EndTime.HasValue && ItemsStatusHandler.HasReplayableMassOperationItem(id);
            return new MassOperationsStatusDTO
            {
                Id = item.Id,
                StartTime = item.StartTime,
                EndTime = item.EndTime,
                Status = item.Status,
                Title = item.Title,
                ItemNumber = item.ItemNumber,
                ItemsCount = item.ItemsCount,
                Result = item.Result,
                Failed = item.Failed ?? false,
                ItemsSucceeded = item.ItemsSucceeded,
                IsBatchOperation = item.IsBatchOperation,
                BatchSize = item.BatchSize,
                TotalItems = item.TotalItems,
                HasReplayableItems = hasReplayableItems
            };
        }

        /// <summary>
        /// Builds one DTO per stored item row of the operation, in the order the handler returns
        /// the rows.
        /// </summary>
        public MassOperationItemStatusesDTO GetMassOperationsItemsStatus(long massoperationId)
        {
            var list = new List<MassOperationItemStatusDTO>();
            var itemsStatuses = ItemsStatusHandler.GetMassoperationItemsStatusForMassoperation(massoperationId);

            // Only case rows that have a database id but no stored display id need a lookup. They
            // are collected so their case numbers come from a single GetCaseNumbers call instead
            // of one call per item.
            var caseIds = itemsStatuses.Where(i => i.DisplayId == null && i.ItemDBId != null && i.ItemType == MassOperationItemStatusDTO.ItemTypes.Case).Select(i => i.ItemDBId.Value);
            var caseNrs = CaseService.GetCaseNumbers(caseIds);

            foreach (var item in itemsStatuses)
            {
                object displayId = item.DisplayId;
                // A stored DisplayId wins. Otherwise the case number is used when the lookup
                // returned one for this database id; if not, the display id stays null.
                if (displayId == null && item.ItemDBId != null && caseNrs.ContainsKey(item.ItemDBId.Value))
                {
                    displayId = caseNrs[item.ItemDBId.Value];
                }

                ReplayableActionArgs replayableActionArgs = null;
                // Deserializing needs both the XML and its type name. If either is null,
                // ReplayArgs stays null, and an object that is not a ReplayableActionArgs also
                // ends up null.
                if (item.ReplayArgsXml != null && item.ReplayArgsTypeInfo != null)
                {
                    // Note: objects get serialized differently depending on whether or not they are a base class, this is why we need XmlSerializer instead of the Serializers
                    var seralizer = new XmlSerializer(Type.GetType(item.ReplayArgsTypeInfo));
                    // The reader is disposed at the end of each loop pass.
                    using var reader = new StringReader(item.ReplayArgsXml);
                    var deserialized = seralizer.Deserialize(reader);
                    replayableActionArgs = deserialized as ReplayableActionArgs;
                }

                list.Add(new MassOperationItemStatusDTO
                {
                    Id = item.Id,
                    Status = item.OperationStatus,
                    State = item.ItemStatus,
                    DisplayId = displayId,
                    ItemDBId = item.ItemDBId,
                    ItemDBGuid = item.ItemDBGuid,
                    ItemType = item.ItemType,
                    Title = item.ItemTitle,
                    WarningMessage = item.WarningMessage,
                    ReplayArgs = replayableActionArgs
                });
            }
            var result = new MassOperationItemStatusesDTO() { Value = list };
            return result;
        }

        /// <summary>
        /// Runs both reads for the same operation id. OnlyGetCommitted affects only the operation
        /// status, not the item list.
        /// </summary>
        public MassOperationAndItemStatusDTO GetMassOperationAndItemsStatus(GetMassOperationAndItemsStatusArgs args) => new ()
        {
            OperationStatus = GetMassOperationsStatus(args.MassOperationId, args.OnlyGetCommitted),
            OperationItemsStatus = GetMassOperationsItemsStatus(args.MassOperationId)
        };

        /// <summary>
        /// Reads the item row with a lock and marks it Ok and Success. It then strips the replay
        /// data, saves the row and counts one more success on the parent operation. An unknown
        /// itemId does nothing.
        /// </summary>
        public void HandleReplayItemExecuted(long itemId)
        {
            var massoperationItemsStatus = ItemsStatusHandler.Get(itemId, true);
            if (massoperationItemsStatus != null)
            {
                massoperationItemsStatus.OperationStatus = MassOperationHelper.ItemStatusOk;
                massoperationItemsStatus.ItemStatus = MassOperationItemStatusDTO.ItemState.Success;
                // With both replay fields cleared, HasReplayableMassOperationItem stops counting
                // this row, since it looks for a non-null ReplayArgsXml.
                massoperationItemsStatus.ReplayArgsTypeInfo = null;
                massoperationItemsStatus.ReplayArgsXml = null;
                ItemsStatusHandler.Update(massoperationItemsStatus);
                SetStatusSuccess(massoperationItemsStatus.MassoperationId);
            }
        }

        /// <summary>
        /// Adds one success and works out Failed and Result again from the new count. For example,
        /// 10 items with 8 succeeded becomes 9: Failed stays true and Result reports 1 of 10
        /// failed. At 10, Failed turns false and Result becomes Ok.
        /// </summary>
        private void SetStatusSuccess(long massOperationId)
        {
            var item = StatusHandler.Get(massOperationId);
            item.ItemsSucceeded += 1;
            item.Failed = item.ItemsSucceeded != item.ItemsCount;
            item.Result = MassOperationHelper.GetStatusResult(item.ItemsCount, item.ItemsSucceeded);
            StatusHandler.Update(item);
        }
    }
}
