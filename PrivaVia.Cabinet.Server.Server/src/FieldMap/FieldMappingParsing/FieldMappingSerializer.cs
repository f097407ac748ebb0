/*
 * Defines the XML model of a field mapping file and the parser that loads all such files under the
 * configured directory. They go into a cache of FieldMappingContainers keyed by each file's Key
 * attribute. Each Parse run rebuilds the whole cache: files are deserialized with schema
 * validation, turned into containers, and checked so that every rule PrecedenceType appears on the
 * mapping's fields. Files that fail are logged and skipped, and GetFieldDataMapping reads the
 * cache by key through the base class.
 */
namespace PrivaVia.Cabinet.Server.Server.FieldMap.FieldMappingParsing;

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using log4net;

using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

/// <summary>
/// Root of one mapping file. Key names the set looked up by GetFieldDataMapping, and Formats holds
/// date formats keyed by field.
/// </summary>
[XmlRoot("FieldMapping", Namespace = "http://vendor.example/fieldmapping/mapping/schema/2015/02/19")]
public class FieldMappingDefinition
{
    #region Public Properties

    [XmlAttribute("Key")]
    public string Key { get; set; }

    [XmlArray("Mappings")]
    [XmlArrayItem("Mapping")]
    public List<MappingDefinition> Mappings { get; set; }

    [XmlArray("Formats")]
    [XmlArrayItem("DateFormat")]
    public List<DateFormatDefinition> DateFormats { get; set; }

    #endregion Public Properties
}

/// <summary>
/// A Mapping groups one or more MappingFields blocks that share the same ordered Rules.
/// </summary>
public class MappingDefinition
{
    #region Public Properties

    [XmlElement("MappingFields")]
    public List<MappingFieldsDefinition> MappingFieldsDefs { get; set; }

    [XmlArray("Rules")]
    [XmlArrayItem("Rule")]
    public List<RuleDefinition> Rules { get; set; }

    #endregion Public Properties
}

/// <summary>
/// MappingField elements sit directly inside MappingFields without a wrapper element, and their
/// order is the order in which candidates are tried.
/// </summary>
public class MappingFieldsDefinition
{
    [XmlAttribute("ResultingKey")]
    public string ResultingKey { get; set; }

    [XmlAttribute("RemoveOriginalKeys")]
    public bool RemoveOriginalKeys { get; set; }

    [XmlElement("MappingField")]
    public List<MappingFieldDefinition> MappingFields { get; set; }
}

/// <summary>
/// Type links a field to rules through PrecedenceType, and a value equal to Default counts as unset
/// when a source key is chosen.
/// </summary>
public class MappingFieldDefinition
{
    [XmlAttribute("Key")]
    public string Key { get; set; }

    [XmlAttribute("Type")]
    public string Type { get; set; }

    [XmlAttribute("Default")]
    public string Default { get; set; }
}

/// <summary>
/// Condition is matched against the conditions given to TransformFieldData, and PrecedenceType
/// selects fields by their Type.
/// </summary>
public class RuleDefinition
{
    [XmlAttribute("Condition")]
    public string Condition { get; set; }

    [XmlAttribute("PrecedenceType")]
    public string PrecedenceType { get; set; }
}

public class DateFormatDefinition
{
    [XmlAttribute("Key")]
    public string Key { get; set; }

    [XmlAttribute("InFormat")]
    public string InFormat { get; set; }

    [XmlAttribute("OutFormat")]
    public string OutFormat { get; set; }
}

public class FieldMappingParser : FileWatchParser<string, FieldMappingContainers>
{
    #region Static Fields

    private static readonly ILog Logger = LogManager.GetLogger(typeof(FieldMappingParser));

    private static XmlSerializer _fieldMappingSerializer;

    private static object FieldMappingSerializerLock = new object();

    #endregion Static Fields

    #region Static Properties

    /// <summary>
    /// Built on first use and shared by all parser instances. The empty overrides leave the mapping
    /// to the attributes on the model classes.
    /// </summary>
    private static XmlSerializer FieldMappingSerializer
    {
        get
        {
            if (_fieldMappingSerializer == null)
            {
                XmlAttributeOverrides attributeOverrides = new XmlAttributeOverrides();
                _fieldMappingSerializer = new XmlSerializer(typeof(FieldMappingDefinition), attributeOverrides);
            }

            return _fieldMappingSerializer;
        }
    }

    #endregion Static Properties
    #region Constructors

    public FieldMappingParser()
    {
        // Subdirectories are watched to match the recursive file scan in Parse.
        Watcher.IncludeSubdirectories = true;
        FileExtension = ".config";
        SetAppSettingsKeyAndDefaultValueDir("FieldMappingDir", "/FieldMappings");
        string schemaDirAppSetting = FieldMappingAppSettings.SchemaDir;
        // The schema directory setting is resolved relative to the mapping directory.
        SchemaPath = Path.Combine(DirectoryPath, schemaDirAppSetting ?? "");
    }

    public FieldMappingParser(string fieldMappingDirectory) : this()
    {
        // Overrides DirectoryPath after the base constructor, so SchemaPath is rebuilt under
        // the given mapping directory.
        DirectoryPath = fieldMappingDirectory;
        SchemaPath = Path.Combine(DirectoryPath, FieldMappingAppSettings.SchemaDir ?? "");
    }

    #endregion Constructors

    #region Public Methods and Operators

    public FieldMappingContainers GetFieldDataMapping(string key = "FieldData")
    {
        return GetElement(key, false);
    }

    #endregion Public Methods and Operators

    #region Methods

    /// <summary>
    /// Returns the first rule PrecedenceType that no field of its mapping carries, or null when all
    /// are consistent. Each ResultingKey is checked once, through the first mapping met for it.
    /// </summary>
    private string ValidatePrecedenceTypes(Dictionary<string, FieldMapping> fieldMappings)
    {
        string precedenceType = null;
        HashSet<string> types = new HashSet<string>();
        foreach (KeyValuePair<string, FieldMapping> keyValuePair in fieldMappings)
        {
            if (keyValuePair.Value != null && !types.Contains(keyValuePair.Value.ResultingKey))
            {
                precedenceType = CheckPrecedenceTypes(keyValuePair.Value);
                if (precedenceType != null)
                {
                    return precedenceType;
                }

                types.Add(keyValuePair.Value.ResultingKey);
            }
        }

        return precedenceType;
    }

    private string CheckPrecedenceTypes(FieldMapping fieldMapping)
    {
        // The type set can include null for fields without a Type, so a rule without a
        // PrecedenceType passes only if some field also lacks a Type. For example, fields typed T1
        // and T2 with a rule of type T3 return T3.
        HashSet<string> types = new HashSet<string>();
        //Make a list of all the types used on mappingfields
        foreach (MappingFieldDefinition mappingField in fieldMapping.RelatedKeys)
        {
            if (!types.Contains(mappingField.Type))
            {
                types.Add(mappingField.Type);
            }
        }

        foreach (RuleDefinition rule in fieldMapping.Rules)
        {
            if (!types.Contains(rule.PrecedenceType))
            {
                return rule.PrecedenceType; //We found a precedence type used in rules that were not found on any the mappingfield
            }
        }

        return null;
    }
    

    /// <summary>
    /// Parse the directory of field mappings
    /// </summary>
    protected override void Parse()
    {
        // Built apart from LocalCache and swapped in by one assignment after the scan. A missing
        // directory leaves the cache empty.
        var newMappings = new Dictionary<string, FieldMappingContainers>();
        Logger.DebugFormat("Parse field mappings - scanning directory '{0}'.", DirectoryPath);

        if (Directory.Exists(DirectoryPath))
        {
            var settings = CreateXmlReaderSettings("mapping.xsd", SchemaPath, "Field mappings");

            foreach (var config in Directory.EnumerateFiles(DirectoryPath, ExtensionWildCard, SearchOption.AllDirectories))
            {
                Logger.DebugFormat("Parse field mapping '{0}'.", config);
                try
                {
                    var def = ParseFieldMappingFile(config, settings);
                    // When two files share a Key, the file enumerated first is kept and the other
                    // is only logged.
                    if (!newMappings.ContainsKey(def.Key))
                    {
                        FieldMappingContainers container = new FieldMappingContainers(def);
                        // One inconsistent mapping rejects the whole definition for this key, not
                        // just that mapping.
                        string precedenceType = ValidatePrecedenceTypes(container.FieldMappings);
                        if (precedenceType == null)
                        {
                            newMappings.Add(def.Key, container);
                        }
                        else
                        {
                            Logger.WarnFormat("Could not parse field mapping with key: '{0}' because the precedenceType: '{1}' is defined in a rule without also being defined in the corresponding mapping field(s)", def.Key, precedenceType);
                        }
                    }
                    else
                    {
                        Logger.WarnFormat("Found two field mappings with the same key: '{0}' only one will be parsed and is usable", def.Key);
                    }
                }
                catch (ParserException ex)
                {
                    // Parser, validation and missing resource errors affect only this file, and
                    // the scan continues with the next one.
                    Logger.Warn(ex.Message, ex);
                }
                catch (ValidationException ex)
                {
                    Logger.Warn(ex);
                }
                catch (MissingResourceException ex)
                {
                    Logger.Warn(ex.Message, ex);
                }
            }
        }

        LocalCache = newMappings;
    }

    private FieldMappingDefinition ParseFieldMappingFile(string filename, XmlReaderSettings settings)
    {
        var fieldMappingDef = Deserialize<FieldMappingDefinition>(filename, FieldMappingSerializer, FieldMappingSerializerLock, settings);
        
        return fieldMappingDef;
    }

    #endregion Methods
}
