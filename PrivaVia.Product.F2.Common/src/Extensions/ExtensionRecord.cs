/*
 * Holds a record of named fields and named lists, each kept in a dictionary keyed by name, and
 * converts it to and from XML and JSON models. A name lives either as a field or as a list.
 * Setting a field over a list name removes the list and queues its name.
 * AddActionsForUnregisteredLists later turns that queue into DeleteListAction entries and empties
 * it. For XML, WriteXml stores the whole serialized ExtensionRecordXmlModel as text inside a Model
 * element, and ReadXml parses it back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using Newtonsoft.Json;
using NullableDictionary = PrivaVia.Utility.NullableDictionary<string, PrivaVia.Product.F2.Common.Extensions.ExtensionField>;

namespace PrivaVia.Product.F2.Common.Extensions;

public class ExtensionRecord : IXmlSerializable
{
    /// <summary>
    /// FieldsModel is the actual store; Fields only views it or replaces it wholesale.
    /// </summary>
    protected NullableDictionary FieldsModel { get; set; }
    protected IEnumerable<ExtensionField> Fields {
        get {
            return FieldsModel.Values;
        }
        set {
            // Replacing Fields rebuilds the dictionary, so two fields with the same name, or a
            // null name, make ToDictionary throw.
            FieldsModel = new NullableDictionary(value.ToDictionary(f => f.Name));
        }
    }

    protected PrivaVia.Utility.NullableDictionary<string, ExtensionList> ListsModel { get; set; }
    protected IEnumerable<ExtensionList> Lists {
        get {
            return ListsModel.Values;
        }
        set {
            ListsModel = new PrivaVia.Utility.NullableDictionary<string, ExtensionList>(value.ToDictionary(l => l.Name));
        }
    }

    public ExtensionRecord() : this(
        new List<ExtensionField>(),
        new List<ExtensionList>()
    )
    {
    }

    /// <summary>
    /// The model's Fields and Lists must be non-null, since the setters call ToDictionary on them.
    /// </summary>
    public ExtensionRecord(ExtensionRecordXmlModel xmlModel) : this(xmlModel.Fields, xmlModel.Lists)
    {
    }

    public ExtensionRecord(ExtensionRecordJsonModel jsonModel) : this(jsonModel.Fields, jsonModel.Lists)
    {
    }

    /// <param name="initialData">A collection of keys with a pre-filled record, this is mainly used for creation of empty records, where you need some or all fields defined with a given value</param>
    public ExtensionRecord(IDictionary<string, object> initialData)
    {
        Fields = initialData.Select(entry => new ExtensionField
        {
            Name = entry.Key,
            Value = entry.Value
        });
        Lists = Enumerable.Empty<ExtensionList>();
        UnRegisteredLists = new List<string>();
    }

    private ExtensionRecord(List<ExtensionField> fields, List<ExtensionList> lists)
    {
        Fields = fields;
        Lists = lists;
        UnRegisteredLists = new List<string>();
    }

    /// <summary>
    /// Both models get fresh lists but the same ExtensionField and ExtensionList objects, so
    /// changing a field through a model changes this record as well.
    /// </summary>
    public ExtensionRecordXmlModel GetXmlModel()
    {
        return new ExtensionRecordXmlModel(
            Fields.ToList(),
            Lists.ToList()
        );
    }

    public ExtensionRecordJsonModel GetJsonModel()
    {
        return new ExtensionRecordJsonModel(
            Fields.ToList(),
            Lists.ToList()
        );
    }

    public IReadOnlyList<ExtensionField> GetFields()
    {
        return Fields.ToList();
    }
    public IReadOnlyList<ExtensionList> GetLists()
    {
        return Lists.ToList();
    }

    public bool ContainsKey(string name)
    {
        return FieldsModel.ContainsKey(name);
    }

    /// <summary>
    /// A null lookup result reads as null, the same as a field that holds null; ContainsKey tells
    /// the two apart.
    /// </summary>
    public object this[string name]
    {
        get
        {
            return FieldsModel[name]?.Value;
        }
        set
        {
            Condition.Requires(name, "name").IsNotNullOrWhiteSpace();

            var field = FieldsModel[name];
            if (field == null)
            {
                // A name currently used as a list becomes a field: the list is dropped and queued
                // for deletion before the field is added.
                if (ListsModel.ContainsKey(name))
                    UnRegisterList(name);

                field = new ExtensionField
                {
                    Name = name,
                    Value = value
                };
                FieldsModel[name] = field;
            }
            else
                field.Value = value;
        }
    }

    public void RemoveField(string name)
    {
        FieldsModel.Remove(name);
    }

    /// <summary>
    /// Returns true only when a new empty list was added. Example: after this["Items"] = 5,
    /// RegisterList("Items") removes that field, adds the list and returns true; a second call
    /// returns false.
    /// </summary>
    public bool RegisterList(string name)
    {
        Condition.Requires(name, "name").IsNotNullOrWhiteSpace();

        if (UnRegisteredLists.Any(n => n == name))
            // The list is marked for deletion, we have no means of undoing the deletion, so we need to return false!
            return false;

        if (ListsModel.ContainsKey(name))
            return false;

        // Drops any field with the same name, so a name is never both a field and a list.
        FieldsModel.Remove(name);

        ListsModel[name] = new ExtensionList
        {
            Name = name
        };

        return true;
    }

    #region Good vs. evil

    /// <summary>
    /// Names of lists removed since the last AddActionsForUnregisteredLists call. Until that call,
    /// they make RegisterList refuse the same name.
    /// </summary>
    private List<string> UnRegisteredLists { get; set; }

    /// <summary>
    /// Appends one DeleteListAction per queued name after the given actions, then clears the queue.
    /// With nothing queued and null actions it returns null; otherwise it returns a new list.
    /// </summary>
    public List<ExtensionListUpdateArgs.ListAction> AddActionsForUnregisteredLists(IEnumerable<ExtensionListUpdateArgs.ListAction> actions)
    {
        foreach (var n in UnRegisteredLists)
        {
            if (actions == null)
                actions = Enumerable.Empty<ExtensionListUpdateArgs.ListAction>();

            actions = actions.Append(new ExtensionListUpdateArgs.DeleteListAction
            {
                ExtensionListName = n
            });
        }
        UnRegisteredLists = new List<string>();

        return actions?.ToList();
    }

    /// <summary>
    /// Does nothing when no list has that name, so a name is queued only when a list was actually
    /// removed.
    /// </summary>
    protected void UnRegisterList(string name)
    {
        var list = ListsModel[name];
        if (list != null) {
            ListsModel.Remove(name);
            UnRegisteredLists.Add(name);
        }
    }

    #endregion Good vs. evil

    public void ClearFields()
    {
        FieldsModel.Clear();
    }

    /// <summary>
    /// Returns an empty record that FullCopy then fills. Because the method is virtual, an override
    /// can return a derived type instead.
    /// </summary>
    public virtual ExtensionRecord ShallowCopy()
    {
        return new ExtensionRecord();
    }

    /// <summary>
    /// The copy gets new ExtensionField objects with the same values, but shares the ExtensionList
    /// objects and starts with an empty deletion queue.
    /// </summary>
    public virtual ExtensionRecord FullCopy()
    {
        var result = ShallowCopy();
        result.Fields = new List<ExtensionField>(Fields.Select(f => new ExtensionField(f)));
        result.Lists = new List<ExtensionList>(Lists);
        return result;
    }

    /// <summary>
    /// Adds only names that are not already fields. Because it goes through the indexer, a name
    /// that is currently a list gets unregistered and queued for deletion.
    /// </summary>
    public void AddMissingFields(IDictionary<string, object> fields)
    {
        if (fields != null)
            foreach (var entry in fields)
                if (!ContainsKey(entry.Key))
                    this[entry.Key] = entry.Value;
    }

    public XmlSchema GetSchema()
    {
        return null;
    }

    public virtual void ReadXml(XmlReader reader)
    {
        // read off the root tag (or any extra tags used when storing the record, that are unknown for this serializer)
        reader.MoveToContent();
        // The empty flag must be read before ReadStartElement moves past the tag. For an empty
        // root, the record keeps its current contents.
        bool isEmptyElement = reader.IsEmptyElement;
        reader.ReadStartElement();

        if (!isEmptyElement)
        {

            // parse the data record into our REST-objects
            using (TextReader tr = new StringReader(reader.ReadElementString("Model")))
            {
                var restObject = ExtensionRecordXmlModel.Deserialize(tr);
                Fields = restObject.Fields;
                Lists = restObject.Lists;
            }

            // consume the root-tag of the data-record
            reader.ReadEndElement();
        }
    }

    /// <summary>
    /// Writes only the Model element, leaving the enclosing element to the caller, which matches
    /// what ReadXml consumes.
    /// </summary>
    public virtual void WriteXml(XmlWriter writer)
    {
        using (TextWriter tw = new StringWriter())
        {
            ExtensionRecordXmlModel.Serialize(tw, GetXmlModel());
            writer.WriteElementString("Model", tw.ToString());
        }
    }
}
