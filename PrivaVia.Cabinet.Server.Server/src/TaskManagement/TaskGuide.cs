/*
 * Represents a task guide record stored in the TaskGuide relation. Its constructor checks the
 * required values and copies the settings. It also flattens the visible references into one
 * delimited DisplayVariants string and serializes the field references to XML text. The ids of the
 * related header, body, layout, side bar, info field, script and search template records are not
 * set there; they stay null until the Set methods are called. The DisplayVariants string, the
 * field reference XML and the derived form key column are turned back into structured values only
 * when they are first read, and the results are then cached.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// domain entity for a taskguide
    /// </summary>
    [Relation("TaskGuide")]
    public class TaskGuide : IHaveTaskGuideId
    {
        /// <summary>
        /// Used by the constructor to join the visible references and by
        /// CreateVisibilityVariantNamesLookup to split them apart again, so any change must keep
        /// both sides in step.
        /// </summary>
        public const string DisplayVariantsDelimiter = "###";
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public string Title { get; protected set; }
        public string TaskGuideKey { get; protected set; }
        public long? HeaderXaml_Id { get; protected set; }
        public long? BodyXaml_Id { get; protected set; }
        public long? HeaderLayoutXml_Id { get; protected set; }
        public long? BodyLayoutXml_Id { get; protected set; }
        public long? SideBarXml_Id { get; protected set; }
        public long? InfoFieldsXml_Id { get; protected set; }
        public long? ScriptsXml_Id { get; protected set; }
        public long? SearchTemplatesXml_Id { get; protected set; }
        public string XmlFieldReferences { get; set; }
        public string DisplayVariants { get; set; }
        public string ProcessStepEnumTypeId { get; set; }
        public string EngineVersion { get; set; }
        public bool RubyScriptsExpectFieldValuesAsStrings { get; set; }
        public string VersionNumber { get; set; }
        public string DataVersion { get; set; }
        public DateTime? LastModified { get; set; }
        public string Checksum { get; set; }
        public string InitializationTaskGuideScriptName { get; set; }
        public string OnTaskGuideOpenedTaskGuideScriptName { get; set; }
        public LayoutVersionEnum? LayoutVersion { get; set; }
        public bool Localize { get; set; }
        public bool HideTaskCompletion { get; set; }
        public bool HideProgressBar { get; set; }
        public string TabHeaderText { get; set; }
        public TaskGuideThemeEnum? Theme { get; set; }
        public TextRenderingEngine TextRenderingEngine { get; set; }
        public bool TransactionalTaskExecution { get; set; }
        public bool AddWritableToReadOnly { get; set; }
        public AutoNavigateEnum AutoNavigate { get; set; } = AutoNavigateEnum.None;

        /// <summary>
        /// Built on first access and cached in _visibilityVariantNames, so changes made to
        /// DisplayVariants after that first read are not seen here.
        /// </summary>
        [Mapping(Field.Ignored)]
        public ILookup<string, IEnumerable<string>> VisibilityVarNames
        {
            get
            {
                if (_visibilityVariantNames == null)
                {
                    _visibilityVariantNames = CreateVisibilityVariantNamesLookup();
                }

                return _visibilityVariantNames;
            }
        }

        ILookup<string, IEnumerable<string>> _visibilityVariantNames;

        /// <summary>
        /// Builds a new dictionary on every read and holds only the header and body ids, not the
        /// layout or other XML ids.
        /// </summary>
        [Mapping(Field.Ignored)]
        public Dictionary<XamlType, long?> XamlIds
        {
            get
            {
                return new Dictionary<XamlType, long?>
                {
                    {XamlType.Header, HeaderXaml_Id },
                    {XamlType.Body, BodyXaml_Id },
                };
            }
        }

        /// <summary>
        /// Deserialized from XmlFieldReferences on first read and then cached; stays null while
        /// XmlFieldReferences is null.
        /// </summary>
        [Mapping(Field.Ignored)]
        public DisplayFieldReferences FieldReferences
        {
            get
            {
                if (_fieldReferences == null && XmlFieldReferences != null)
                {
                    using (TextReader stream = new StringReader(XmlFieldReferences))
                    {
                        _fieldReferences = XmlSerializerSingleton<DisplayFieldReferences>.Deserialize(stream);
                    }
                }

                return _fieldReferences;
            }
        }

        DisplayFieldReferences _fieldReferences;
        /// <summary>
        /// The SQL Server FOR XML PATH('') subquery turns the TaskGuideForm rows into sibling
        /// elements with no root, for example
        /// "&lt;FormKey&gt;a&lt;/FormKey&gt;&lt;FormKey&gt;b&lt;/FormKey&gt;".
        /// </summary>
        [Mapping(Field.Derived, Sql = "SELECT FormKey FROM TaskGuideForm WHERE TaskGuide_Id=TaskGuide.Id FOR XML PATH('')")]
        public string UsedFormKeysXml { get; set; }
        /// <summary>
        /// Caches the parsed container for UsedFormKeys.
        /// </summary>
        UsedFormKeyContainer _usedFormKeys {  get; set; }

        [XmlRoot(ElementName = "UsedFormKeyContainer")]
        public class UsedFormKeyContainer
        {
            [XmlElement(ElementName = "FormKey")]
            public List<string> Keys { get; set; }
        }

        [Mapping(Field.Ignored)]
        public List<string> UsedFormKeys
        {
            get
            {
                if (_usedFormKeys == null && UsedFormKeysXml != null)
                {
                    // Wraps the root-less fragment in a UsedFormKeyContainer element so it can be
                    // deserialized. The property itself is overwritten with the wrapped text.
                    // After _usedFormKeys is set the branch is skipped, so the wrapping is not
                    // repeated.
                    UsedFormKeysXml = $"<{nameof(UsedFormKeyContainer)}>{UsedFormKeysXml}</{nameof(UsedFormKeyContainer)}>";
                    using (TextReader stream = new StringReader(UsedFormKeysXml))
                    {
                        _usedFormKeys = XmlSerializerSingleton<UsedFormKeyContainer>.Deserialize(stream);
                    }
                }

                // Returns an empty list when there is no XML or the container has no Keys, so
                // callers never get null.
                return _usedFormKeys?.Keys ?? new List<string>();
            }
        }

        public TaskGuide() { }

        public TaskGuide(string title, string taskGuideKey, HashSet<string> visibleReferences, string engineVersion,
            DisplayFieldReferences fieldReferences, bool rubyScriptsExpectFieldValuesAsStrings, string processStepEnumTypeId,
            string versionNumber, string dataVersion, DateTime lastModified, string checksum, string initializationTaskGuideScriptName,
            string onTaskGuideOpenedTaskGuideScriptName, LayoutVersionEnum? layoutVersion, bool localize, bool hideTaskCompletion,
            bool hideProgressBar, string tabHeaderText, TaskGuideThemeEnum? theme, bool transactionalTaskExecution, bool addWritableToReadonly,
            TextRenderingEngine textRenderingEngine, AutoNavigateEnum autoNavigate)
        {
            // Only title, taskGuideKey, visibleReferences and checksum are checked; every other
            // argument is stored as given.
            Condition.Requires(title, nameof(title)).IsNotNullOrEmpty();
            Condition.Requires(taskGuideKey, nameof(taskGuideKey)).IsNotNullOrEmpty();
            Condition.Requires(visibleReferences, nameof(visibleReferences)).IsNotNull();
            Condition.Requires(checksum, nameof(checksum)).IsNotNullOrEmpty();

            Title = title;
            TaskGuideKey = taskGuideKey;
            // An empty set gives an empty string, which CreateVisibilityVariantNamesLookup treats
            // as no variants.
            DisplayVariants = String.Join(DisplayVariantsDelimiter, visibleReferences);

            EngineVersion = engineVersion;
            ProcessStepEnumTypeId = processStepEnumTypeId;
            RubyScriptsExpectFieldValuesAsStrings = rubyScriptsExpectFieldValuesAsStrings;
            VersionNumber = versionNumber;
            DataVersion = dataVersion;
            LastModified = lastModified;
            Checksum = checksum;
            InitializationTaskGuideScriptName = initializationTaskGuideScriptName;
            OnTaskGuideOpenedTaskGuideScriptName = onTaskGuideOpenedTaskGuideScriptName;
            LayoutVersion = layoutVersion;
            Localize = localize;
            HideTaskCompletion = hideTaskCompletion;
            HideProgressBar = hideProgressBar;
            TabHeaderText = tabHeaderText;
            Theme = theme;
            TransactionalTaskExecution = transactionalTaskExecution;
            AddWritableToReadOnly = addWritableToReadonly;
            TextRenderingEngine = textRenderingEngine;
            AutoNavigate = autoNavigate;

            // Stores the field references as XML text in XmlFieldReferences. FieldReferences later
            // deserializes that text back on demand.
            using (TextWriter writer = new StringWriter())
            {
                XmlSerializerSingleton<DisplayFieldReferences>.Serialize(writer, fieldReferences);
                XmlFieldReferences = writer.ToString();
            }
        }

        /// <summary>
        /// All three layout-related ids are replaced together; passing null clears an id.
        /// </summary>
        public void SetLayoutXmlIds(long? headerLayoutXmlId, long? bodyLayoutXmlId, long? sideBarXmlId)
        {
            HeaderLayoutXml_Id = headerLayoutXmlId;
            BodyLayoutXml_Id = bodyLayoutXmlId;
            SideBarXml_Id = sideBarXmlId;
        }

        public void SetInfoFieldsXmlId(long infoFieldsXmlId)
        {
            InfoFieldsXml_Id = infoFieldsXmlId;
        }

        public void SetScriptsXmlId(long? scriptsXmlId)
        {
            this.ScriptsXml_Id = scriptsXmlId;
        }

        public void SetSearchTemplatesXmlId(long? searchTemplatesXmlId)
        {
            this.SearchTemplatesXml_Id = searchTemplatesXmlId;
        }

        /// <summary>
        /// Each "###"-separated entry is split on "&amp;&amp;&amp;". The last part becomes the
        /// lookup key and the parts before it become the values. For example,
        /// "A&amp;&amp;&amp;B&amp;&amp;&amp;V1###V2" gives V1 → [A, B] and V2 → [] (an empty
        /// sequence). Repeated keys are grouped under the same lookup key, each with its own
        /// sequence.
        /// </summary>
        private ILookup<string, IEnumerable<string>> CreateVisibilityVariantNamesLookup()
        {
            // When DisplayVariants is null or empty, an empty lookup is returned instead of
            // splitting.
            if (String.IsNullOrEmpty(DisplayVariants)) return Enumerable.Empty<Tuple<string, IEnumerable<string>>>()
                    .ToLookup(t => t.Item1, t => t.Item2);

            var entries = DisplayVariants.Split(new []{ DisplayVariantsDelimiter}, StringSplitOptions.None);
            return entries.Select(s =>
            {
                    var parts = s.Split(new string[] { "&&&" }, StringSplitOptions.None);
                    // An entry with no "&&&" becomes its own key with no values.
                    return parts.Length > 1 ? Tuple.Create(parts[parts.Length - 1], parts.Take(parts.Length - 1)) :
                        Tuple.Create(parts[0], Enumerable.Empty<string>());
                })
                .ToLookup(t => t.Item1, t => t.Item2);
        }

        /// <summary>
        /// Passes the title, the key and the Localize flag to TaskGuideUtility.Localize on every
        /// read; the result is not cached.
        /// </summary>
        [Mapping(Field.Ignored)]
        public string LocalizedTitle => TaskGuideUtility.Localize(Title, TaskGuideKey, this.Localize);
    }
}
