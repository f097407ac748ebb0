/*
 * Holds one row of the DelayedActionForTimer table. The row records a deferred action: its type,
 * its XML-serialized arguments, when it was scheduled, who started it, who performs it and which
 * node it concerns. The row also keeps its outcome timestamps. Outside the mapper's parameterless
 * constructor, values are set only by the full constructor and the three time methods.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PrivaVia.Database;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.DelayedTimerActions
{
    [Relation("DelayedActionForTimer")]
    public sealed class DelayedActionForTimer
    {
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }
        public DelayedTimerActionType DelayedActionType { get; private set; }
        /// <summary>
        /// XML text of the args class that matches DelayedActionType. The executor deserializes it
        /// into that type.
        /// </summary>
        public string SerializedDelayedActionArgs { get; private set; }
        public DateTime DelayedTime { get; private set; }
        /// <summary>
        /// A row counts as pending only while both ExecutedTime and FailedTime are null.
        /// </summary>
        public DateTime? ExecutedTime { get; private set; }
        public DateTime? FailedTime { get; private set; }
        /// <summary>
        /// The initiator of this action
        /// </summary>
        public int? FromDocId { get; private set; }
        /// <summary>
        /// The performer of this action
        /// </summary>
        public int? ToDocId { get; private set; }
        public long? NodeId { get; private set; }

        public DelayedActionForTimer() { }

        public DelayedActionForTimer(DelayedTimerActionType delayedAction, string serializedDelayedActionArgs, DateTime delayedTime, int fromDocId, int toDocId, long? nodeId)
        {
            DelayedActionType = delayedAction;
            SerializedDelayedActionArgs = serializedDelayedActionArgs;
            DelayedTime = delayedTime;
            FromDocId = fromDocId;
            ToDocId = toDocId;
            NodeId = nodeId;
        }

        public void SetExecutedTime()
        {
            // The timestamp comes from DBHandler's Now, the same clock the service uses for
            // DelayedTime.
            ExecutedTime = new DBHandler().Now;
        }

        public void SetFailedTime()
        {
            FailedTime = new DBHandler().Now;
        }

        public void RemoveFailedTime()
        {
            // Clearing FailedTime puts the row back into the pending set returned by
            // GetUnExecutedNonFailedActions.
            FailedTime = null;
        }
    }
}
