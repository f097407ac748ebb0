/*
 * Data for a started self-service reply process: reply key and URL, process and identity details,
 * merge values, case and task-guide references, an optional expiry and an optional record. Nested
 * types describe document sets, documents and properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PrivaVia.F2.Messages.TaskManagement
{
    public class SelfServiceReplyProcessStartedEvent
    {
        public string ReplyKey { get; set; }
        public string ReplyUrl { get; set; }
        public string ProcessName { get; set; }
        public string Identity { get; set; }
        public Dictionary<string, string> RequiredIdentities { get; set; }
        /// <summary>
        /// Unlike the typed RequiredIdentities map, this is a non-generic Hashtable, so keys and
        /// values come back as object and need casting.
        /// </summary>
        public Hashtable MergeValues { get; set; }
        public string CaseNumber { get; set; }
        public string ExtraFieldNamingText { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public List<DocumentSet> Documents { get; set; }
        public List<Property> Properties { get; set; }
        public long CaseNodeId { get; set; }
        public long TaskGuideInstanceId { get; set; }
        public string ItemKey { get; set; }
        public Guid? RecordGuid { get; set; }
        public string RecordType { get; set; }
        public int IssuingUserId { get; set; }
        public string TaskGuideKey { get; set; }

        public class DocumentSet
        {
            public string Title { get; set; }
            public string Name { get; set; }
            public long? ListLength { get; set; }
            /// <summary>
            /// Starts as an empty list, so documents can be added to a new set at once. The outer
            /// Documents and Properties lists start null.
            /// </summary>
            public List<Document> Documents { get; set; } = new List<Document>();
        }

        public class Document
        {
            public long NodeId { get; set; }
            public string Title { get; set; }
            public bool ShowPDF { get; set; }
            public int? ListIndex { get; set; }
        }

        public class Property
        {
            public string Name { get; set; }
            public string SimpleValue { get; set; }
            /// <summary>
            /// SimpleValue and ListValue sit side by side as strings, with Type a free string.
            /// Nothing in this class ties Type to either value.
            /// </summary>
            public string ListValue { get; set; }
            public string Type { get; set; }
        }
    }
}
