/*
 * Watches a directory tree for .config files and turns each one into a title-to-items map of case
 * templates. Templates are checked against identity references loaded once at construction. Parse
 * rebuilds the whole cache, keyed by each file's Key. A file that fails to load is logged and
 * skipped. Within a file, a template with a blank or repeated title or an unknown reference is
 * dropped while its siblings stay. GetCaseTemplates merges the cached files into one map by title,
 * and all serializer calls share one static XmlSerializer and lock.
 */
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.ProgressCodes;
using PrivaVia.Cabinet.Server.Server.IdentityReferences;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CaseTemplates;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.IdentityReferences;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates.CaseTemplatesParsing;

public class CaseTemplatesParser : FileWatchParser<string, CaseTemplatesCollection>
{
    private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(CaseTemplatesParser));
    /// <summary>
    /// Filled on first use of CurrentUser and kept for the life of this parser.
    /// </summary>
    private EsdhUserInfo _currentUser;    
    private static XmlSerializer _caseTemplatesSerializer;

    /// <summary>
    /// Passed to every base Serialize and Deserialize call here, so they all run under one shared
    /// lock.
    /// </summary>
    private static object CaseTemplatesSerializerLock = new object();

    /// <summary>
    /// Directory passed to the constructor. When it is null or empty, the app settings directory is
    /// used instead. The same value is passed to the identity references parser.
    /// </summary>
    private string XsdPath { get; set; }

    private EsdhUserInfo CurrentUser => _currentUser ??= ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

    private EnumTypeItemInfoHandler EnumTypeItemInfoHandler { get; set; }
    private ProgressCodeHandler ProgressCodeHandler { get; set; }
    /// <summary>
    /// Created on first access with empty overrides, so the mapping comes only from the attributes
    /// on the definition classes. All parser instances then reuse it.
    /// </summary>
    private static XmlSerializer CaseTemplatesSerializer
    {
        get
        {
            if (_caseTemplatesSerializer == null)
            {
                var attrOverrides = new XmlAttributeOverrides();
                _caseTemplatesSerializer = new XmlSerializer(typeof(CaseTemplatesDefinition), attrOverrides);
            }
            return _caseTemplatesSerializer;
        }
    }
    /// <summary>
    /// Known identity references keyed by reference string, set once in the constructor;
    /// ValidateReference rejects any template reference missing here.
    /// </summary>
    private Dictionary<string, IdentityReferencesItem> References { get; set; }

    /// <summary>
    /// Sets up the watched directory and schema path, then handlers and references. A failure
    /// reading identity references fails construction. With SchemaDir null, SchemaPath equals
    /// DirectoryPath.
    /// </summary>
    public CaseTemplatesParser(string xsdPath = null)
    {
        Watcher.IncludeSubdirectories = true;
        FileExtension = ".config";

        XsdPath = xsdPath;
        SetPathAndDefaultValueDir(!string.IsNullOrEmpty(XsdPath) ? XsdPath : CaseTemplatesAppSettings.Dir);
        string schemaDirName = CaseTemplatesAppSettings.SchemaDir;
        SchemaPath = Path.Combine(DirectoryPath, schemaDirName != null ? schemaDirName : "");

        InitializeHandlers();
        GetIdentityReferences();
    }

    private void InitializeHandlers()
    {
        EnumTypeItemInfoHandler = new EnumTypeItemInfoHandler();
        ProgressCodeHandler = new ProgressCodeHandler(CurrentUser);
    }

    private void GetIdentityReferences()
    {
        var references = new IdentityReferencesParser(XsdPath).GetIdentityReferences();
        References = references;
    }

    /// <summary>
    /// Returns without touching LocalCache when case templates are not licensed, so any previous
    /// cache stays. Otherwise it builds a fresh map and assigns it at the end, so a missing
    /// directory leaves an empty cache.
    /// </summary>
    protected override void Parse()
    {
        if (!new LicenseService().LicenseInformation.CaseTemplatesLicensed) return;

        var templatesAndReferences = new Dictionary<string, CaseTemplatesCollection>();

        Logger.DebugFormat("Parsing case templates - scanning directory '{0}'.", DirectoryPath);
        if (Directory.Exists(DirectoryPath))
        {
            // Built once per scan and shared by every file in it.
            var caseTemplatesXsdReaderSettings = CreateXmlReaderSettings("CaseTemplates.xsd", SchemaPath, "Case templates");

            // Nested folders are searched too, so any two files anywhere in the tree compete for
            // the same Key.
            foreach (var filename in Directory.EnumerateFiles(DirectoryPath, ExtensionWildCard, SearchOption.AllDirectories))
            {
                // For each filename in the directory that matches our extension...
                Logger.DebugFormat("Parsing case templates from '" + filename + "'.");

                var templates = new CaseTemplatesCollection();

                try
                {
                    var caseTemplatesFile = ParseCaseTemplatesFile(filename, caseTemplatesXsdReaderSettings);

                    // The first file seen with a Key wins, which depends on enumeration order;
                    // later files with that Key are skipped whole.
                    if (templatesAndReferences.ContainsKey(caseTemplatesFile.Key))
                    {
                        Logger.Error("Two or more case template files can not have the same name: '" + caseTemplatesFile.Key + "', only the first occurence will be used");
                        continue;
                    }

                    if (caseTemplatesFile != null)
                    {
                        // Each file gets its own collection, so titles must be unique within a
                        // file but may repeat across files.
                        ParseCaseTemplates(caseTemplatesFile.CaseTemplates, templates);

                        templatesAndReferences[caseTemplatesFile.Key] = templates;
                    }                    
                }
                catch (Exception ex)
                {
                    // Any exception from this file only skips it; the scan carries on with the
                    // next file.
                    Logger.Error("Attempting to parse '" + filename + "' failed, error: " + ex.Message, ex);
                    continue;
                }
            }
        }
        // One assignment replaces the whole cache, so files removed since the last scan drop out.
        LocalCache = templatesAndReferences;
    }

    private CaseTemplatesDefinition ParseCaseTemplatesFile(string filename, XmlReaderSettings settings)
    {
       return Deserialize<CaseTemplatesDefinition>(filename, CaseTemplatesSerializer, CaseTemplatesSerializerLock, settings);
    }

    /// <summary>
    /// Stores each valid template's Items under its title. An unknown reference throws inside the
    /// try, so that template is logged and skipped while the rest of the file loads. Attached units
    /// are only validated and are not kept.
    /// </summary>
    private void ParseCaseTemplates(List<CaseTemplateDefinition> caseTemplates, CaseTemplatesCollection templates)
    {
        if (caseTemplates == null || templates.CaseTemplates == null) return;

        foreach (var caseTemplate in caseTemplates)
        {
            try
            {
                if (caseTemplate == null || !ValidateCaseTemplateTitle(caseTemplate.Title, templates))
                {
                    continue;
                }

                ValidateAttachedUnits(caseTemplate.AttachedUnits);
                ValidateCaseTemplateItems(caseTemplate);

                templates.CaseTemplates[caseTemplate.Title] = caseTemplate.Items;
            }
            catch (Exception ex)
            {
                Logger.Error("Could not parse case template with Title " + caseTemplate.Title + ", got error: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Example: titles "A", " ", "A" keep only the first "A"; the blank title and the repeat are
    /// each warned about and skipped.
    /// </summary>
    private bool ValidateCaseTemplateTitle(string title, CaseTemplatesCollection templatesAndReferences)
    {
        if (string.IsNullOrWhiteSpace(title))
        {
            Logger.Warn("A case template has an empty title, that is not allowed.");
            return false;
        }
        else if (templatesAndReferences.CaseTemplates.ContainsKey(title))
        {
            Logger.Warn("The title '" + title + "' was used by more than one case template, titles must be unique.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Null entries are skipped, and blank references pass because ValidateReference ignores them.
    /// </summary>
    private void ValidateAttachedUnits(List<AttachedUnitDefinition> attachedUnits)
    {
        foreach (var unit in attachedUnits)
        {
            if (unit == null)
            {
                continue;
            }

            ValidateReference(unit?.Reference);
        }
    }

    private void ValidateCaseTemplateItems(CaseTemplateDefinition caseTemplate)
    {
        foreach (var item in caseTemplate.Items)
        {
            ValidateCaseTemplateItem(item);
        }
    }

    /// <summary>
    /// Type checks and a read-only item without selections only log warnings. Only an unknown
    /// selected reference throws and rejects the template.
    /// </summary>
    private void ValidateCaseTemplateItem(CaseTemplateItemDefinition item)
    {
        if (item == null) return;

        ValidateType(item);

        if (item.SelectedItems == null || item.SelectedItems.Count == 0)
        {
            if (item.IsReadOnly) Logger.Warn($"The case template item with key '{item.Key}' has IsReadOnly set to true but doesn't have any selected items."); 
        }
        else
        {
            foreach (var selectedItem in item.SelectedItems)
            {
                ValidateReference(selectedItem?.Reference);
            }
        }
    }

    /// <summary>
    /// Warns when app settings hide the item's type but keeps the item. Other keys are not checked,
    /// and ActionCodes or DisposalCodes can log two warnings.
    /// </summary>
    private void ValidateType(CaseTemplateItemDefinition item)
    {
        switch(item.Key)
        {
            case DataTemplateItem.JournalPlans:
                if (CaseAppSettings.UseJournalPlan == UseJournalPlanEnum.False) Logger.Warn($"UseJournalPlan is set to false, case templates of type '{item.Key}' can not be shown when this is the case.");
                break;
            case DataTemplateItem.ActionCodes:
                if (CaseAppSettings.UseJournalPlan == UseJournalPlanEnum.False) Logger.Warn($"UseJournalPlan is set to false, case templates of type '{item.Key}' can not be shown when this is the case.");
                if (CaseAppSettings.HideActionCode) Logger.Warn($"HideActionCode is set to true, case templates of type '{item.Key}' can not be shown when this is the case.");
                break;
            case DataTemplateItem.DisposalCodes:
                if (CaseAppSettings.UseJournalPlan == UseJournalPlanEnum.False) Logger.Warn($"UseJournalPlan is set to false, case templates of type '{item.Key}' can not be shown when this is the case.");
                if (CaseAppSettings.HideDisposalCode) Logger.Warn($"HideDisposalCode is set to true, case templates of type '{item.Key}' can not be shown when this is the case.");
                break;
        }
    }

    /// <summary>
    /// Null, empty or whitespace references are accepted. Any other reference must be a key of
    /// References, or MissingResourceException goes to the caller's catch.
    /// </summary>
    private void ValidateReference(string reference)
    {
        if (string.IsNullOrWhiteSpace(reference)) return;

        if (!References.ContainsKey(reference))
            throw new MissingResourceException("The reference '" + reference + "' is missing.");
    }

    /// <summary>
    /// Merges the cached per-file collections by title. When two files share a title, the one
    /// visited later overwrites the earlier. An empty result logs a warning but is still returned.
    /// </summary>
    public Dictionary<string, List<CaseTemplateItemDefinition>> GetCaseTemplates()
    {
        var allItems = GetCollection();

        var caseTemplatesWithReferences = new Dictionary<string, List<CaseTemplateItemDefinition>>();
        foreach (var item in allItems.Items)
        {
            AddReferences(item, caseTemplatesWithReferences);
        }
        if (caseTemplatesWithReferences.Count == 0) Logger.Warn($"Did not find any case templates.");        

        return caseTemplatesWithReferences;
    }

    private void AddReferences(CaseTemplatesCollection caseTempCollection, Dictionary<string, List<CaseTemplateItemDefinition>> result)
    {
        if (caseTempCollection == null) return;

        foreach (var caseTemplate in caseTempCollection.CaseTemplates)
        {
            result[caseTemplate.Key] = caseTemplate.Value;
        }
    }

    public void Serialize<T>(string identifier, T input, MemoryStream serializedOutput)
    {
        Serialize(identifier, input, serializedOutput, CaseTemplatesSerializerLock);
    }

    /// <summary>
    /// Builds fresh reader settings from SchemaPath on every call, then deserializes under the
    /// shared lock.
    /// </summary>
    public T Deserialize<T>(string title, MemoryStream data)
    {
        var caseTemplatesXsdReaderSettings = CreateXmlReaderSettings("CaseTemplates.xsd", SchemaPath, "Case templates");
        return Deserialize<T>(title, data, caseTemplatesXsdReaderSettings, CaseTemplatesSerializerLock);
    }
}
