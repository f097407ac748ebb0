/*
 * Stores mail receivers and reads them back either for one task item or for every item of a task
 * guide at once, the latter grouped by item Id.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class MailReceiverHandler
    {
        protected GenericHandler<MailReceiver> Handler { get; set; }

        public MailReceiverHandler()
        {
            Handler = new GenericHandler<MailReceiver>(null /* notifcations not needed */);
        }

        public void Save(MailReceiver receiver)
        {
            Handler.Create(receiver);
        }

        public IEnumerable<MailReceiver> GetMailReceiversForTask(long taskId)
        {
            var receivers = Handler.Read("TaskGuideTaskItem_Id = @taskId", new { taskId });

            return receivers;
        }

        public ILookup<long, MailReceiver> GetMailReceiversForTaskGuide(long taskGuideId)
        {
            var receivers = Handler.Read(
                "TaskGuideTaskItem_Id in (select Id from TaskGuideItem where TaskGuide_Id = @taskGuideId)", new { taskGuideId });

            // The IN filter matches only rows with a non-null item Id, so Value is present for
            // each row read; looking up an item with no receivers gives an empty sequence.
            return receivers.ToLookup(r => r.TaskGuideTaskItem_Id.Value);
        }
        protected static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(MailReceiverHandler));
    }
}
