using System;
using System.Linq;
using System.Transactions;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;

namespace PrivaVia.DataLifecycleManagement
{
    /// <summary>
    /// This handler, deals with core db interaction responsibilty related to "DLMBatchState" objects (Table)
    /// </summary>
    public class DLMBatchStateHandler : NotificationReceiver
    {
        private GenericHandler<DLMBatchState> genericHandler;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public DLMBatchStateHandler()
        {
            this.genericHandler = new GenericHandler<DLMBatchState>();
        }

        /// <summary>
        /// This type will obtain the DLMBatchState type that has been saved to the database, to identify the current DLM Batch state
        /// </summary>
        /// <returns></returns>
        public DLMBatchState ReadActiveBatchState()
        {
            // Filters on the integer value of Completed, so any row in another state counts as the
            // one active batch.
            var dlmBatchStateList = this.genericHandler.Read($"state != {(int)DLMBatchStateType.Completed}");
            if (dlmBatchStateList == null) return null;
            // More than one open row breaks the single-batch rule that CreateDLMBatchStat relies
            // on, so this is raised as critical instead of picking one.
            if (dlmBatchStateList.Count > 1) throw new CriticalException("More than one active DLM Batch");
            return dlmBatchStateList.FirstOrDefault();
        }
        
        /// <summary>
        /// This method will allow the DLM Batch state object to be updated with the new changes
        /// </summary>
        /// <param name="dLMBatchState"></param>
        public void UpdateDLMBatchState(PrivaVia.DataLifecycleManagement.DLMBatchState dLMBatchState)
        {
            this.genericHandler.Update(dLMBatchState);
        }

        /// <summary>
        /// This method create a new DLM Batch state when the database is in a state where there is no already open DLM Batch, state is not 7 (completed)
        /// </summary>
        /// <param name="batchSelectionCodition"></param>
        /// <returns></returns>
        public DLMBatchState CreateDLMBatchStat(string batchSelectionCodition)
        {
            var activeDLMBatchState = this.ReadActiveBatchState();
            // Only one batch may be open at a time; a new one is refused until the previous row
            // reaches Completed.
            if (activeDLMBatchState != null) throw new ArgumentException("You can't have more than one active DLM batch active");
            
            // A new batch starts at ExtractSelected, skipping Initial, and Created uses local time
            // rather than UTC.
            var createDLMBatchState = new DLMBatchState
            {
                State = DLMBatchStateType.ExtractSelected,
                Created = DateTime.Now,
                BatchSelectionCodition = batchSelectionCodition
            };

            this.genericHandler.Create(createDLMBatchState);

            // Re-read instead of returning the local object so the caller gets the row with its
            // database-assigned Id.
            return this.ReadActiveBatchState();
        }
    }
}
