/*
 * Wraps a generic database handler for per-item mass operation rows. It adds rows with length
 * limits, reads them by id or by parent operation, updates them and checks for replayable rows. It
 * also turns an exception into the user-facing status text stored on a failed item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using PrivaVia.Utility;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.StringUtility;

namespace PrivaVia.Cabinet.Server.Server.MassOperationsStatus
{
    public class MassoperationItemsStatusHandler
    {
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private GenericHandler<MassoperationItemsStatus> Handler;

        public MassoperationItemsStatusHandler()
        {
            Handler = new GenericHandler<MassoperationItemsStatus>();
        }

        /// <summary>
        /// A null row is ignored without any error.
        /// </summary>
        public void Add(MassoperationItemsStatus massoperationItemsStatus)
        {
            if (massoperationItemsStatus == null)
            {
                return;
            }

            // Matching with the database constraint definition for the column: CREATE TABLE MassoperationItemsStatus ([OperationStatus] nvarchar(255), [ItemTitle] nvarchar(255) );
            massoperationItemsStatus.OperationStatus = PrivaVia.StringUtility.Utility.Truncate(massoperationItemsStatus.OperationStatus, 255, "...");
            massoperationItemsStatus.ItemTitle = PrivaVia.StringUtility.Utility.Truncate(massoperationItemsStatus.ItemTitle, 255, "...");

            Handler.Create(massoperationItemsStatus);
        }

        /// <summary>
        /// useLock is passed straight to the generic handler. The service takes a locked read
        /// before it changes an item.
        /// </summary>
        public MassoperationItemsStatus Get(long itemId, bool useLock)
        {
            return Handler.Get(itemId, useLock);
        }

        public bool Update(MassoperationItemsStatus item)
        {
            return Handler.Update(item);
        }

        /// <summary>
        /// Counts the operation's rows that still hold replay XML. Any count above zero means the
        /// operation has replayable items.
        /// </summary>
        public bool HasReplayableMassOperationItem(long massoperationId)
        {
            var args = new Dictionary<string, object>();
            args.Add("massoperationId", massoperationId);
            return Handler.ExistsWhere("MassoperationId = @massoperationId and ReplayArgsXml is not null", args) > 0;
        }

        public List<MassoperationItemsStatus> GetMassoperationItemsStatusForMassoperation(long massoperationId)
        {
            return Handler.Read("MassoperationId = @param1", massoperationId);
        }

        /// <summary>
        /// Aggregate exceptions are flattened recursively, one line per inner exception, so nested
        /// aggregates are expanded too. For access denied, the raw message is used when it may be
        /// shown on the client; otherwise MessageForUsers, then a localized generic text. UI
        /// exceptions use MessageForUsers unless it is empty. Any other exception uses its Message.
        /// </summary>
        public static string GenerateOperationStatusTextForException(Exception e)
        {
            if (e is AggregateException)
                return String.Join("\n", ((AggregateException)e).InnerExceptions.Select(ie => GenerateOperationStatusTextForException(ie)));

            if (e is AccessDeniedException)
            {
                if (((AccessDeniedException)e).ShowMessageOnClient)
                    return e.Message;

                if (!String.IsNullOrEmpty(((AccessDeniedException)e).MessageForUsers))
                    return ((AccessDeniedException)e).MessageForUsers;

                return _("Access denied");
            }
            
            if (e is UIApplicationException)
                return ((UIApplicationException)e).MessageForUsers.IsNullOrEmpty() ? e.Message : ((UIApplicationException)e).MessageForUsers;

            return e.Message;
        }
    }
}
