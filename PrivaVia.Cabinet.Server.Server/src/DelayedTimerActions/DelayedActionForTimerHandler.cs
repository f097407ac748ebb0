/*
 * Reads and updates DelayedActionForTimer rows through a GenericHandler. Each of the three update
 * methods loads the row with a lock, throws UIApplicationException if the row is missing, changes
 * one timestamp on the entity and writes it back. The queries define a pending action as one with
 * neither an executed nor a failed time.
 */
using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Cabinet.Server.Server.DelayedTimerActions
{
    public class DelayedActionForTimerHandler
    {
        private GenericHandler<DelayedActionForTimer> Handler { get; } = new GenericHandler<DelayedActionForTimer>();

        public long Create(DelayedActionForTimer delayedActionForTimer) => (long)Handler.Create(delayedActionForTimer);

        public DelayedActionForTimer SetExecutedTime(long actionId)
        {
            // The true argument is the same lock flag that GetFromId forwards as useLock. It is
            // taken before the row is changed and updated.
            var delayedActionForTimer = Handler.Get(actionId, true);
            if (delayedActionForTimer == null) throw new UIApplicationException("The action you are trying to update does not exist");

            delayedActionForTimer.SetExecutedTime();

            Handler.Update(delayedActionForTimer);

            return delayedActionForTimer;
        }

        public DelayedActionForTimer SetFailedTime(long actionId)
        {
            var delayedActionForTimer = Handler.Get(actionId, true);
            if (delayedActionForTimer == null) throw new UIApplicationException("The action you are trying to update does not exist");

            delayedActionForTimer.SetFailedTime();

            Handler.Update(delayedActionForTimer);

            return delayedActionForTimer;
        }

        public DelayedActionForTimer RemoveFailedTime(long actionId)
        {
            var delayedActionForTimer = Handler.Get(actionId, true);
            if (delayedActionForTimer == null) throw new UIApplicationException("The action you are trying to update does not exist");

            delayedActionForTimer.RemoveFailedTime();

            Handler.Update(delayedActionForTimer);

            return delayedActionForTimer;
        }

        public List<DelayedActionForTimer> GetUnExecutedNonFailedActions()
        {
            // The filter is a raw where clause on the column names. It returns every pending row,
            // regardless of type or DelayedTime.
            return Handler.Read("ExecutedTime is null and FailedTime is null");
        }

        public bool ExistsUnExecutedAndNonFailedWithDocIdAndNodeId(DelayedTimerActionType type, int docId, long nodeId)
        {
            var parameters = new Dictionary<string, object>();
            parameters["docId"] = docId;
            parameters["nodeId"] = nodeId;
            parameters["type"] = type;

            var result = Handler.ExistsWhere("DelayedActionType = @type and ToDocId = @docId and NodeId = @nodeId and ExecutedTime is null and FailedTime is null", parameters);

            return result != 0;
        }

        public DelayedActionForTimer GetFromId(long id, bool useLock = false) => Handler.Get(id, useLock);

    }
}
