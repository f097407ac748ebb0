/*
 * Scans the task guide directory and its subfolders for module files. Each file is deserialized
 * against the module schema into a ModuleDefinition keyed by its file name without the extension,
 * and a SHA-1 checksum of its text is recorded. Parse rebuilds LocalCache and RecentlyParsed.
 * GetModuleDefinitions parses if nothing is cached and returns a container snapshot. The
 * serializer, its lock and the checksum map are static, so every instance shares them.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Xml.Serialization;
using System;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
public class ModulesParser : FileWatchParser<string, ModuleDefinition>
{
    private static PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(ModulesParser));
    private bool ThrowOnParseErrors { get; set; }
    public static XmlSerializer ModuleSerializer
    {
        get
        {
            // The serializer is created on first use and then reused.
            if (_moduleSerializer == null)
            {
                _moduleSerializer = new XmlSerializer(typeof(ModuleDefinition));
            }
            return _moduleSerializer;
        }
    }
    /// <summary>
    /// The files are enumerated lazily and recursively, each time this property is read.
    /// </summary>
    private static IEnumerable<string> FileNames { get => Directory.EnumerateFiles(DirectoryPath, ExtensionWildCard, SearchOption.AllDirectories); }

    public List<string> RecentlyParsed = new List<string>();

    public ModulesParser(bool throwOnParseErrors = false)
    {
        FileExtension = ".module.xml";
        Watcher.IncludeSubdirectories = true;
        FileExtension = FileExtension;
        SetAppSettingsKeyAndDefaultValueDir("TaskGuideDir", "/TaskGuides");
        SchemaPath = Path.Combine(DirectoryPath, TaskManagementAppSettings.TaskGuideSchemaDir);
        ThrowOnParseErrors = throwOnParseErrors;
    }

    protected override void Parse()
    {
        // When modules are disabled, the previous cache and the RecentlyParsed list stay as they
        // were.
        if (TaskGuideParser.ModulesDisabled)
            return;
        RecentlyParsed.Clear();
        Logger.DebugFormat("Parse module files - scanning directory '{0}'.", DirectoryPath);
        LocalCache = ParseAllModuleFiles();
    }

    protected Dictionary<string, ModuleDefinition> ParseAllModuleFiles()
    {
        // Keys ignore case, so "Pump" and "pump" in different folders collide.
        var returnVal = new Dictionary<string, ModuleDefinition>(StringComparer.OrdinalIgnoreCase);

        if (!Directory.Exists(DirectoryPath))
            return returnVal;

        foreach (var fileName in FileNames)
        {
            var key = FilePath2Key(fileName);
            {
                try
                {
                    // For a duplicate, the entry already parsed is removed as well. With
                    // a/x.module.xml and b/x.module.xml, no "x" is kept. A third c/x.module.xml
                    // would then be added again.
                    if (returnVal.ContainsKey(key))
                    {
                        returnVal.Remove(key);
                        throw new ParserException($"Tasks file with name '{key}' is not unique in folder '{DirectoryPath}' (and sub folders)");
                    }
                    logger.Debug("Parse Module file: '" + fileName + "'");
                    var fileData = ParseFile(key, fileName);
                    RecentlyParsed.Add(key);
                    returnVal.Add(key, fileData);
                }
                catch (ParserException pex)
                {
                    logger.Error(pex);
                    // Without the flag, a failing file is logged and skipped. Only ParserException
                    // is caught.
                    if (ThrowOnParseErrors)
                        throw;  //no breaking of the loop on main thread and GUI (even if it is not loaded)
                }
            }
        }

        return returnVal;
    }

    protected ModuleDefinition ParseFile(string key, string fileName)
    {
        var settings = CreateXmlReaderSettings("module.xsd", SchemaPath, "module");
        // The checksum is stored before deserializing, so it is recorded even for a file that then
        // fails to parse.
        CheckSum[key] = TaskGuideParser.ToSha1(CheckSumAlg, File.ReadAllText(fileName));
        var returnVal = Deserialize<ModuleDefinition>(fileName, ModuleSerializer, ModuleSerializerLock, settings);
        returnVal.Initialize(key);

        return returnVal;
    }

    public static string GetCheckSumFromKey(string key)
    {
        // An unknown key returns null instead of throwing.
        if (CheckSum.ContainsKey(key))
            return CheckSum[key];
        else
            return null;
    }

    private static XmlSerializer _moduleSerializer;
    private static object ModuleSerializerLock = new object();
    private static string FilePath2Key(string filePath)
    {
        var fileName = Path.GetFileName(filePath);
        // Only the extension length is cut off, so "Pump.module.xml" becomes "Pump".
        var key = fileName.Substring(0, fileName.Length -FileExtension.Length);
        return key;
    }

    private static SHA1 CheckSumAlg = SHA1.Create();
    protected static Dictionary<string, string> CheckSum = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public ModuleDefinitionsContainer GetModuleDefinitions()
    {
        ParseIfNotCached();
        ModuleDefinitionsContainer newResult;
        // The snapshot is taken under CacheLock. The container copies both collections, so the
        // caller's result does not change when a later Parse runs.
        lock (CacheLock)
        {
            newResult = new ModuleDefinitionsContainer(LocalCache, RecentlyParsed);
        }

        return newResult;
    }
}
