/*
 * A plain record ties a string payload to a node and a process name, and two domain events wrap
 * such a record so its creation or update can be raised as an IDomainEvent.
 */
using PrivaVia.Utility;
namespace PrivaVia.CaseManagement.Extensibility.Server.Modules.ExtensionStore
{
    public class ExtensionData
    {
        public long Id { get; set; }
        public int NodeType { get; set; }
        public long NodeId { get; set; }
        public string ProcessName { get; set; }
        public string Data { get; set; }


    }

    public class ExtensionDataCreatedDomainEvent : IDomainEvent
    {
        /// <summary>
        /// Set only in the constructor, this holds the very object passed in, so later edits to
        /// that record show through the event.
        /// </summary>
        public ExtensionData Data { get; private set; }
        public ExtensionDataCreatedDomainEvent(ExtensionData data)
        {
            Data = data;
        }
    }

    public class ExtensionDataUpdatedDomainEvent : IDomainEvent
    {
        public ExtensionData Data { get; private set; }
        public ExtensionDataUpdatedDomainEvent(ExtensionData data)
        {
            Data = data;
        }
    }
}
