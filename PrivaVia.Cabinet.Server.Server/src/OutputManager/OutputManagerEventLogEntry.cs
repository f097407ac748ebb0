/*
 * Maps one row of the OutputManagerEventLog relation: a dated description attached to a dispatch
 * item through DispatchItemId. All mapped values are fixed at construction because the setters are
 * protected.
 */
using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.OutputManager
{
    [Relation("OutputManagerEventLog")]
    public class OutputManagerEventLogEntry
    {
        #region Mapped Fields

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public long DispatchItemId { get; protected set; }
        public DateTime Date { get; protected set; }
        public string Description { get; protected set; }
        /// <summary>
        /// The event log handler's DeleteExternalEvents removes only entries with this flag set.
        /// </summary>
        public bool External { get; protected set; }

        #endregion

        /// <summary>
        /// Use only for construction from database.
        /// </summary>
        public OutputManagerEventLogEntry()
        {
        }

        /// <summary>
        /// External defaults to true. The reply handler passes false for its failure note, so that
        /// note survives DeleteExternalEvents.
        /// </summary>
        public OutputManagerEventLogEntry(long dispatchItemId, DateTime date, string description, bool external = true)
        {
            DispatchItemId = dispatchItemId;
            Date = date;
            Description = description;
            External = external;
        }
    }
}
