using System;
using System.Xml.Serialization;
using System.Collections.Generic;


namespace PrivaVia.F2.SelfService.Interface
{
    /// <summary>
    /// Holds important information from the F2 Register function. For further information, please refer to the F2 Developer Guide.
    /// </summary>
    public class RegisterReplyArgs
    {
        /// <summary>
        /// A object containing list of documents passed to F2.
        /// </summary>
        public class DocumentSet
        {
            ///<summary>
            /// The document property used as the action list title.
            ///</summary>
            public string Title { get; set; }
            ///<summary>
            /// The name of the action list set in the F2 application configuration.
            ///</summary>
            public string Name { get; set; }
            /// <summary>
            /// The length of the list.
            /// </summary>
            public long? ListLength { get; set; }
            ///<summary>
            /// The list of documents in the action list.
            ///</summary>
            public List<Document> Documents { get; set; } = new List<Document>();
        }
        /// <summary>
        /// A object containing details of a document passed to F2.
        /// </summary>
        public class Document
        {
            /// <summary>
            /// The document ID of the document 
            /// </summary>
            public long DocumentId { get; set; }
            /// <summary>
            /// The document title
            /// </summary>
            public string Title { get; set; }
            /// <summary>
            /// Show document pages or only the cover page
            /// </summary>
            public bool ShowPDF { get; set; }
            /// <summary>
            /// This value is required to update or retrieve a specific document in an action list
            /// </summary>
            public int? ListIndex { get; set; }
        }
        /// <summary>
        /// A object containing a specific property and the value passed to F2.
        /// </summary>
        public class Property
        {
            /// <summary>
            /// The field name.
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// The value of the field.
            /// </summary>
            public string SimpleValue { get; set; }
            /// <summary>
            /// 	The index of the list properties.
            /// </summary>
            public string ListValue { get; set; }
            /// <summary>
            /// The .NET type of the property value.
            /// </summary>
            public string Type { get; set; }
        }

        /// <summary>
        /// The reply key received on F2 callback, used to retrieve and send information back to F2 through the Reply method.
        /// </summary>
        public string ReplyKey { get; set; }
        /// <summary>
        /// The name of current process that is calling F2.
        /// </summary>
        public string ProcessName { get; set; }
        /// <summary>
        /// The user identity of current process; required for process initialization and pre-identification.
        /// </summary>
        public string Identity { get; set; }
        /// <summary>
        /// List of other identities.
        /// </summary>
        public Dictionary<string, string> RequiredIdentities { get; set; }
        /// <summary>
        /// Oject containing data to be merged onto documents.
        /// </summary>
        public string MergeData { get; set; }
        /// <summary>
        /// The identifier of the current case.
        /// </summary>
        public string CaseNumber { get; set; }
        /// <summary>
        /// The case (prime) node Id.
        /// </summary>
        public long? CaseNodeId { get; set; }
        /// <summary>
        /// Title to be appended to the list and field naming.
        /// </summary>
        public string ExtraFieldNamingText { get; set; }
        /// <summary>
        /// Effective date with which to filter document segments; F2 will only show segments that have a start date earlier than the
        /// specified date, and an end date as well for segments that have end dates..
        /// </summary>
        public DateTime? ExpirationDate { get; set; }
        /// <summary>
        /// Flag to specify that the reply is My Cases reply or a Outcome Notice reply.
        /// </summary>
        public bool? IsMyCasesReply { get; set; }

        /// <summary>
        /// URL to return back to after submitting a page.
        /// </summary>
        public string ReturnUrl { get; set; }
        /// <summary>
        /// The list of document sets to be displayed as action lists.
        /// </summary>
        public List<DocumentSet> Documents { get; set; }

        /// <summary>
        /// The list of properties to be passed to F2.
        /// </summary>
        public List<Property> Properties { get; set; }
        /// <summary>
        /// This key is required to update or retrieve a specific document in an action list.
        /// </summary>
        public string ItemKey { get; set; }
        /// <summary>
        /// The record guid to select the property to be passed to the F2 fields.
        /// </summary>
        /// <remarks>Use item key instead. If item key is null or empty, then this method will be used.</remarks>
        public Guid? RecordGuid { get; set; }
    }

    /// <summary>
    /// Fields holds single values by name and Lists reuses the request list shape, so list rows
    /// arrive as arrays of name and value inputs.
    /// </summary>
    public class ExternalRequestArgs
    {
        public Dictionary<string, string> Fields { get; set; }
        /// <summary>
        /// Dictionary properties cannot be handled by XmlSerializer, so this type is suited to
        /// other serialisers rather than XML.
        /// </summary>
        public ExternalRequest.ListInput[] Lists { get; set; }
    }

    public class ExternalRequest
    {
        public class Input
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        public class ListInput
        {
            public string Name { get; set; }
            /// <summary>
            /// Each inner array is one row of the list, holding that row's name and value pairs;
            /// rows may differ in length.
            /// </summary>
            public Input[][] Values { get; set; }
        }

        public Input[] Inputs { get; set; }
        public ListInput[] ListInputs { get; set; }
    }

    /// <summary>
    /// Root element and namespace must match what the receiving side expects; changing either
    /// breaks deserialisation of existing payloads.
    /// </summary>
    [XmlRoot("Response", Namespace = "http://privavia.com/selfservice/schema/")]
    public class WebActionResponseData
    {
        public class ListData
        {
            public string Name { get; set; }
            /// <summary>
            /// The array is written as a Records element wrapping one Record element per entry; a
            /// null array writes no Records element at all.
            /// </summary>
            [XmlArray("Records")]
            [XmlArrayItem("Record")]
            public RecordData[] Records { get; set; }
            /// <summary>
            /// ClearList travels alongside the records, so a response can both carry records and
            /// set this flag for the same list.
            /// </summary>
            public bool ClearList { get; set; }
        }

        public class RecordData
        {
            /// <summary>
            /// RecordId is excluded from XML, so it is never written out and a deserialised record
            /// gets a fresh value from the constructor instead of the sent one.
            /// </summary>
            [XmlIgnore]
            public string RecordId { get; set; }
            [XmlArray("Inputs")]
            [XmlArrayItem("Input")]
            public InputData[] Inputs { get; set; }

            /// <summary>
            /// Each new record gets a new Guid string, so two records built with the same inputs
            /// still have distinct ids within one process.
            /// </summary>
            public RecordData()
            {
                RecordId = Guid.NewGuid().ToString();
            }
        }

        public class InputData
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        public bool Success { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Top-level inputs are serialised as an Inputs element with one Input child each, the same
        /// shape used inside every record.
        /// </summary>
        [XmlArray("Inputs")]
        [XmlArrayItem("Input")]
        public InputData[] Inputs { get; set; }

        /// <summary>
        /// Lists are serialised as a Lists element with one List child per entry, each carrying its
        /// own Records.
        /// </summary>
        [XmlArray("Lists")]
        [XmlArrayItem("List")]
        public ListData[] Lists { get; set; }
    }
}
