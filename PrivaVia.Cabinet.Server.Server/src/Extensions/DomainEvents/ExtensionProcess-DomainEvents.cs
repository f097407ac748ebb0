using PrivaVia.Cabinet.Server.DomainEvents;

namespace PrivaVia.Cabinet.Server.Server.Extensions.DomainEvents
{
    /// <summary>
    /// Event raised when deleting a list.
    /// </summary>
    public class ExtensionListDeletedDomainEvent : EsdhDomainEvent
    {
        /// <summary>
        /// Only the record id and list name are carried, not the deleted rows.
        /// </summary>
        public long ExtensionRecordId { get; }
        public string ListName { get; }

        public ExtensionListDeletedDomainEvent(long extensionRecordId, string listName)
        {
            ExtensionRecordId = extensionRecordId;
            ListName = listName;
        }
    }

    /// <summary>
    /// Event raised when deleting a single row in a list.
    /// </summary>
    public class ExtensionRowDeletedDomainEvent : EsdhDomainEvent
    {
        public IExtensionDataRow Row { get; }

        public ExtensionRowDeletedDomainEvent(IExtensionDataRow row)
        {
            Row = row;
        }
    }

    /// <summary>
    /// Event raised when deleting multiple rows in a list.
    /// </summary>
    public class ExtensionRowsForRecordDeletedDomainEvent : EsdhDomainEvent
    {
        /// <summary>
        /// Signals that all rows of the record were deleted at once rather than one row per event.
        /// </summary>
        public long ExtensionRecordId { get; }

        public ExtensionRowsForRecordDeletedDomainEvent(long extensionRecordId)
        {
            ExtensionRecordId = extensionRecordId;
        }
    }
}
