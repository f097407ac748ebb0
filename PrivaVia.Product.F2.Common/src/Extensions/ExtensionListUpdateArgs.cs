/*
 * Describes a batch of list changes for one extension: ExtensionId selects the extension and
 * Actions holds the operations in order. Append and replace actions can carry a default record of
 * field values. It is kept in an XML-serializable wrapper because XmlSerializer cannot write an
 * IDictionary directly.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Utility;
using Newtonsoft.Json;

namespace PrivaVia.Product.F2.Common.Extensions;

public class ExtensionListUpdateArgs
{
    public long ExtensionId { get; set; }

    public List<ListAction> Actions { get; set; }

    /// <summary>
    /// Actions starts as an empty list, so callers can add to it without a null check; the
    /// id-taking constructor chains here and gets the same list.
    /// </summary>
    public ExtensionListUpdateArgs()
    {
        Actions = new List<ListAction>();
    }

    public ExtensionListUpdateArgs(long extensionId) : this()
    {
        ExtensionId = extensionId;
    }

    /// <summary>
    /// These XmlInclude entries let the serializer write and read each concrete action held in the
    /// abstract Actions list. A new action type must be added here too.
    /// </summary>
    [XmlInclude(typeof(AppendAction))]
    [XmlInclude(typeof(UpdateAction))]
    [XmlInclude(typeof(ReplaceAction))]
    [XmlInclude(typeof(DeleteAction))]
    [XmlInclude(typeof(DeleteListAction))]
    public abstract class ListAction
    {
    }

    public abstract class ActionWithDefaultRecord : ListAction
    {
        /// <summary>
        /// This public property is the serialized form. DefaultRecord reads and writes through it,
        /// and DefaultRecord itself is skipped by XML.
        /// </summary>
        public XmlSerializableDictionaryWrapper<object> _defaultRecordSerializable { get; set; }

        /// <summary>
        /// A list of field names and values that should be applied to all elements in a list before applying any other
        /// operations for this given list
        /// </summary>
        [XmlIgnore]
        public IDictionary<string, object> DefaultRecord
        {
            // Returns null when no default record was ever set, for example after the
            // parameterless constructor.
            get => _defaultRecordSerializable?.GetDictionary();
            // Assigning null stores an empty dictionary instead, so the wrapper exists after any
            // assignment.
            set => _defaultRecordSerializable = new XmlSerializableDictionaryWrapper<object>(value ?? new Dictionary<string, object>());
        }

        public ActionWithDefaultRecord()
        {
        }

        public ActionWithDefaultRecord(IDictionary<string, object> defaultRecord)
        {
            DefaultRecord = defaultRecord;
        }
    }

    public class AppendAction : ActionWithDefaultRecord
    {
        public string ExtensionListName { get; set; }
        public ExtensionRow Row { get; set; }

        public AppendAction()
        {
        }

        /// <summary>
        /// Passing a null defaultRecord still goes through the setter and leaves an empty default
        /// record rather than none.
        /// </summary>
        public AppendAction(string listName, ExtensionRow row, IDictionary<string, object> defaultRecord) : base(defaultRecord)
        {
            ExtensionListName = listName;
            Row = row;
        }
    }

    public class UpdateAction : ListAction
    {
        public ExtensionRow Row { get; set; }
    }

    public class ReplaceAction: ActionWithDefaultRecord
    {
        public ExtensionRow Row { get; set; }

        public ReplaceAction()
        {
        }

        public ReplaceAction(ExtensionRow row, IDictionary<string, object> defaultRecord) : base(defaultRecord)
        {
            Row = row;
        }
    }

    public class DeleteAction : ListAction
    {
        public Guid Id { get; set; }
    }

    public class DeleteListAction : ListAction
    {
        public string ExtensionListName { get; set; }
    }
}
