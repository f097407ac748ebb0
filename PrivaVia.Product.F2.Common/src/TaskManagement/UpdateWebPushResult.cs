using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement;

/// <summary>
/// Log entries and per-action update instructions produced by a web push update.
/// </summary>
public class UpdateWebPushResult
{
    public List<ActionLogEntryDTO> LogEntries { get; set; }
    public WebPushActionUpdateArgs[] UpdateArgs { get; set; }

    public class WebPushActionUpdateArgs
    {
        public long ActionId { get; set; }

        /// <summary>
        /// If PendingAsync is false, then the updater should update the data model 
        /// itself (by calling UpdateItemById on the items repository),
        /// if PendingAsync is true, then the updater can assume that we will 
        /// start an async fletcherfetcher update for the specific item.
        /// </summary>
        public bool PendingAsync { get; set; }
    }
}
