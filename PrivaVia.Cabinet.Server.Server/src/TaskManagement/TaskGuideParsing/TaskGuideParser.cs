/*
 * Loads task guides from every *.guide.xml under a watched directory tree, together with the
 * shared info fields, all *.forms.xml forms and each guide's optional *.scripts.xml. It validates
 * each guide, cuts the fields and forms down to what the guide uses, and stores them as serialized
 * XML with MD5 digests and a SHA1 checksum. Control flows from ParseIfNotCached through the base
 * class into Parse and ParseFullTaskGuides. That method deserializes every guide first and then
 * runs ParseTaskGuide on each one. Static state is shared by all instances: CachedForms,
 * AppSettingCheckSum, and lazily built serializers guarded by static lock objects. Module handling
 * is skipped because ModulesDisabled returns true.
 */
using log4net;
using PrivaVia.Cabinet.Server.Server.TaskManagement.AppSettings;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Fields.GuideVars;
using PrivaVia.Product.F2.Common.TaskManagement.Fields.Utility;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using PrivaVia.Comparison;
using PrivaVia.Cabinet.Server.Server.TaskManagement.InfoFieldsParsing;
using PrivaVia.Utility;
using System.Security.Cryptography;
using Utility = PrivaVia.Product.F2.Common.TaskManagement.Fields.Utility;
using SHA1 = System.Security.Cryptography.SHA1;
using PrivaVia.StringUtility;
using System.Collections;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing
{
/// <summary>
/// Guides are keyed by file name minus FileExtension. The collection is rebuilt as a whole by Parse
/// and read through the base class's GetCollection and GetElement.
/// </summary>
public class TaskGuideParser : SelfActivatingFileWatchParser<string, TaskGuideDefinition>
{
    /// <summary>
    /// Module parsing and validation are disabled.
    /// </summary>
    public static bool ModulesDisabled => true;

    private static ILog Logger = LogManager.GetLogger(typeof(TaskGuideParser));
    /// <summary>
    /// ModuleVersionId is a GUID that changes whenever this assembly is rebuilt. Mixing it into
    /// every guide checksum makes a rebuilt server produce new checksums even for unchanged guide
    /// files.
    /// </summary>
    private static string CurrentBuildID = Assembly.GetExecutingAssembly().ManifestModule.ModuleVersionId.ToString();

    private GuideValidator GuideValidator;
    private FormsValidator FormsValidator;
    /// <summary>
    /// Static and shared by all instances. It holds the settings hash from the most recent
    /// ParseIfNotCached call; the next call compares against it, and CalculateGuideCheckSum hashes
    /// it into each guide.
    /// </summary>
    private static string AppSettingCheckSum;
    /// <summary>
    /// Static forms cache filled by ParseForms and reset to null by TaskGuideParser_OnCacheCleared.
    /// Until it is reset, every instance returns the same FormsDefinition.
    /// </summary>
    private static FormsDefinition CachedForms;

    /// <summary>
    /// Assigns a default instance to GenericInstance the first time the type is used.
    /// </summary>
    static TaskGuideParser()
    {
        GenericInstance = new TaskGuideParser();
    }

    /// <summary>
    /// SchemaPath and GuideValidator are derived from DirectoryPath, so they are created only after
    /// SetAppSettingsKeyAndDefaultValueDir has applied the directory setting.
    /// </summary>
    public TaskGuideParser()
    {
        // Guides are looked up recursively (SearchOption.AllDirectories elsewhere), so the watcher
        // must also see nested folders.
        Watcher.IncludeSubdirectories = true;
        FileExtension = ".guide.xml";
        // Companion files are registered with the base watcher next to the main .guide.xml
        // extension.
        AuxiliaryFileExtensions = new List<string> { ".scripts.xml", ".config.xml", ".forms.xml", ".fields.xml" };
        SetAppSettingsKeyAndDefaultValueDir(TaskManagementAppSettings.TaskGuideDir.AppSettingKey, TaskManagementAppSettings.TaskGuideDir.DefaultValue);
        SchemaPath = Path.Combine(DirectoryPath, TaskManagementAppSettings.TaskGuideSchemaDir);

        GuideValidator = new GuideValidator(DirectoryPath);
        FormsValidator = new FormsValidator();

        // Clearing the parser cache must also drop the static forms cache; otherwise ParseForms
        // would keep returning forms read before the files changed.
        OnCacheCleared += TaskGuideParser_OnCacheCleared;
    }

    private void TaskGuideParser_OnCacheCleared(object sender, EventArgs e)
    {
        CachedForms = null;
    }

    /// <summary>
    /// The default constructor runs first and builds SchemaPath and GuideValidator from the
    /// configured directory. Both are rebuilt here so they follow the given directory;
    /// FormsValidator does not depend on the directory and is kept.
    /// </summary>
    public TaskGuideParser(string taskGuideDirectory) : this()
    {
        DirectoryPath = taskGuideDirectory;
        SchemaPath = Path.Combine(DirectoryPath, TaskManagementAppSettings.TaskGuideSchemaDir);
        GuideValidator = new GuideValidator(DirectoryPath);
    }

    /// <summary>
    /// Reads guide.xsd from the schema folder and reports problems through onValidationError.
    /// </summary>
    public XmlSchema GetTaskGuideSchema()
    {
        return ParseSchema(SchemaPath, "guide.xsd", onValidationError);
    }

    /// <summary>
    /// Goes through ParseForms with throwOnException false, so parse and validation errors in forms
    /// files are collected and ignored here. A missing key and a missing forms file both surface as
    /// MissingResourceException.
    /// </summary>
    public FormDefinition GetForm(string formKey)
    {
        try
        {
            List<FormsValidator.Error> errors;
            var forms = ParseForms(false, out errors);
            var form = forms?.GetForm(formKey, false);
            if (form == null) throw new MissingResourceException(string.Format("Could not find form '{0}'.", formKey));
            return form;
        }
        catch (FileNotFoundException e)
        {
            throw new MissingResourceException(string.Format("Could not find forms definition file '{0}'.", e.FileName));
        }
    }

    /// <summary>
    /// Only checks that guide.xsd is present in the schema folder; nothing else about the setup is
    /// verified.
    /// </summary>
    public bool IsSaneSetup()
    {
        return File.Exists(Path.Combine(SchemaPath, "guide.xsd"));
    }

    /// <summary>
    /// The settings hash is recomputed on every call. A changed setting forces a full reparse even
    /// when no file changed, because the guide checksums depend on these settings. The new hash is
    /// stored before base.ParseIfNotCached so that checksums computed during that parse use it.
    /// </summary>
    protected override bool ParseIfNotCached()
    {
        var newCheckSum = CalculateAppSettingCheckSum();
        var appSettingChanged = AppSettingCheckSum != newCheckSum;
        AppSettingCheckSum = newCheckSum;

        // && binds tighter than ||, so changed module files count only when modules are enabled.
        // With ModulesDisabled true, only guide-related file changes and settings changes matter.
        FilesChanged = FilesChanged || appSettingChanged || FileWatchParser<string, ModuleDefinition>.FilesChanged && !ModulesDisabled;

        return base.ParseIfNotCached();
    }

    public TaskGuideDefinition ParseFullGuide(string guideKey)
    {
        // Take(2) is enough to tell three cases apart: no file, exactly one file, or a duplicate
        // key. Two files with the same name in different subfolders give the same key.
        var paths = Directory.EnumerateFiles(DirectoryPath, "*.guide.xml", SearchOption.AllDirectories).Where(p => FilePath2TaskGuideKey(p) == guideKey).Take(2);
        // Zero matches throws. Two matches leave guidePath null, which makes ParseFullTaskGuides
        // scan the whole directory instead of one file. For example, a/Intake.guide.xml and
        // b/Intake.guide.xml give null here. In that mode a failing guide is logged and skipped,
        // unless it has validation errors, because throwOnValidationErrors is true.
        var guidePath = paths.Count() == 0 
            ? throw new Server.TaskManagement.TaskGuideParsing.ParserException($"Task guide with key '{guideKey}' is not found in folder '{DirectoryPath}'")
            : paths.Count() == 2 ? null : paths.First();
        var guide = ParseFullTaskGuides(guidePath, true, true)?[guideKey];
        return guide;
    }

    /// <summary>
    /// Reads through the base class cache, which ParseIfNotCached keeps up to date.
    /// </summary>
    public IEnumerable<TaskGuideDefinition> AllGuides { get { return GetCollection().Items; } }

    protected override string NotInCacheErrorMsg
    {
        get
        {
            // The {0} placeholder is filled with the requested guide key.
            return "Could not find task guide '{0}' on server. Please contact the system administrator.";
        }
    }

    /// <summary>
    /// Uses the default flags, so a broken guide is logged and left out instead of failing the
    /// whole load. LocalCache is replaced as a whole, so guides whose files were removed disappear.
    /// </summary>
    protected override void Parse()
    {
        Logger.DebugFormat("Parse task guides - scanning directory '{0}'.", DirectoryPath);
        LocalCache = ParseFullTaskGuides();
    }

    /// <summary>
    /// Removes only as many characters as FileExtension is long and does not check the suffix. For
    /// example, C:\guides\Intake.guide.xml gives Intake.
    /// </summary>
    public string FilePath2TaskGuideKey(string filePath)
    {
        var filename = Path.GetFileName(filePath);
        var taskGuideKey = filename.Substring(0, filename.Length - FileExtension.Length);
        return taskGuideKey;
    }

    /// <summary>
    /// Works in two phases. First every guide file is deserialized; then each guide is parsed with
    /// the full list, so a guide's environment can see the other guides. With guideFilePath set,
    /// parse errors, validation errors and missing resources are rethrown; otherwise they are
    /// logged and the guide is left out.
    /// </summary>
    Dictionary<string, TaskGuideDefinition> ParseFullTaskGuides(string guideFilePath = null, bool throwOnFieldsErrors = false, bool throwOnValidationErrors = false)
    {
        bool parseSpecificGuideFile = guideFilePath != null;
        var paths = new List<TaskGuideDefinition>();
        var guides = new Dictionary<string, TaskGuideDefinition>();

        // With no specific file and no directory, the method returns an empty dictionary.
        if (guideFilePath != null || Directory.Exists(DirectoryPath))
        {
            var settings = CreateXmlReaderSettings("guide.xsd");
            // Stays an empty container while modules are disabled and is still passed to
            // ParseTaskGuide.
            var moduleManager = new ModuleDefinitionsContainer();
            InfoFieldsDefinition allInfoFields;
            FormsDefinition forms;

            try
            {
                // Parse Fields
                try
                {
                    // Takes the first item of the info fields collection, the definition shared by
                    // all guides.
                    allInfoFields = new Server.TaskManagement.InfoFieldsParsing.InfoFieldsParser(TaskManagementReferenceTypes.CaseOnly, throwOnFieldsErrors).GetCollection().Items.ElementAt(0);
                }
                catch (InfoFieldsParsing.InfoFieldsValidator.InfoFieldsValidationException e)
                {
                    // When not throwing, the exception's ValidFields still allow guides to be
                    // parsed against the fields that passed validation.
                    if (throwOnFieldsErrors)
                        throw new ParserException(e.Message);
                    allInfoFields = e.ValidFields;
                }

                // Parse Forms and Modules
                List<FormsValidator.Error> formsErrors;
                // Forms errors are only logged here. With throwOnFieldsErrors true, ParseForms
                // throws instead of returning errors.
                forms = ParseForms(throwOnFieldsErrors, out formsErrors, allInfoFields);
                foreach (var error in formsErrors) Logger.Error(error.Message);

                // Never entered while ModulesDisabled returns true.
                if (!ModulesDisabled)
                {
                    try
                    {
                        var formKeys = forms.GetKeys().ToList();
                        var moduleErrors = new List<CheckError>();
                        moduleManager = new ModulesParser(false).GetModuleDefinitions();
                        moduleManager.Validate(allInfoFields, formKeys, moduleErrors, false);
                        moduleErrors.DoForEach(error => Logger.Error(error.Message));
                    }
                    catch (ParserException e)
                    {
                        Logger.Error("Parsing of module files failed: " + e.Message);
                    }
                }
            }
            catch (ValidationException e)
            {
                // A ValidationException from fields or forms aborts the whole load in both modes,
                // because it is rethrown as ParserException.
                Logger.Error("Parsing of shared fields and forms files failed: " + e.Message);
                throw new ParserException(e.Message);
            }

            // Parse Task Guides
            var filePaths = !parseSpecificGuideFile ? Directory.EnumerateFiles(DirectoryPath, "*.guide.xml", SearchOption.AllDirectories) : new[] { guideFilePath };
            foreach (var path in filePaths)
            {
                // TheOnlyFileToCompile is compared with the bare file name. A null setting lets
                // every file through; otherwise even an explicitly requested guideFilePath is
                // skipped when its name differs.
                if (TaskManagementAppSettings.TheOnlyFileToCompile.Value == null || Path.GetFileName(path) == TaskManagementAppSettings.TheOnlyFileToCompile.Value)
                {
                    try
                    {
                        var taskGuideKey = FilePath2TaskGuideKey(path);
                        Logger.DebugFormat("Parse task guide '{0}'.", path);
                        // Uses the shared guide serializer under its lock, with reader settings
                        // validating against guide.xsd.
                        var taskGuide = Deserialize<TaskGuideDefinition>(path, TaskGuideSerializer, TaskGuideSerializerLock, settings);
                        // FileName and Key come from the path, not from the XML, and later steps
                        // rely on FileName to reach the file again.
                        taskGuide.FileName = path;
                        taskGuide.Key = taskGuideKey;
                        paths.Add(taskGuide);
                    }
                    catch (ParserException e)
                    {
                        Logger.Error(e.Message);
                        if (parseSpecificGuideFile)
                            throw;
                    }
                }
            }

            // Every guide deserialized in the first phase is passed as the guides list, including
            // ones that later fail.
            foreach (var guide in paths)
            {
                try
                {
                    Logger.DebugFormat("Validate task guide '{0}'.", guide.FileName);
                    List<CheckError> errors;
                    // throwOnErrors is true, so problems arrive as exceptions and the errors list
                    // is not read.
                    ParseTaskGuide(guide.FileName, guide, paths, forms, allInfoFields, moduleManager, out errors, true);
                    // Dictionary.Add throws ArgumentException when a key is already present.
                    guides.Add(guide.Key, guide);
                }
                catch (ParserException e)
                {
                    Logger.Error(e.Message);
                    if (parseSpecificGuideFile)
                        throw;
                }
                catch (ValidationException e)
                {
                    // A ValidationException may carry a list of errors. Each one is logged
                    // separately, or the message alone is logged when the list is empty.
                    if (e.Errors == null || e.Errors.Count == 0)
                    {
                        Logger.Error(e.Message);
                    }
                    else
                    {
                        foreach (var error in e.Errors)
                            Logger.Error(error.Message);
                    }

                    // throwOnValidationErrors only affects validation failures; parser and
                    // missing-resource errors are rethrown only in single-file mode.
                    if (parseSpecificGuideFile || throwOnValidationErrors)
                        throw;
                }
                catch (MissingResourceException e)
                {
                    Logger.Error(e.Message);
                    if (parseSpecificGuideFile)
                        throw;
                }
            }
        }

        return guides;
    }

    /// <summary>
    /// Maps element names inside a process's Tasks array to task subclasses, so for example a
    /// CaseParty element deserializes as CasePartyTaskDefinition. It is built once and then reused.
    /// </summary>
    public static XmlAttributes TaskAttributes
    {
        get
        {
            if (_taskAttributes == null)
            {
                _taskAttributes = new XmlAttributes();
                _taskAttributes.XmlArrayItems.Add(new XmlArrayItemAttribute("Task", typeof(TaskDefinition)));
                _taskAttributes.XmlArrayItems.Add(new XmlArrayItemAttribute("CaseParty", typeof(CasePartyTaskDefinition)));
                _taskAttributes.XmlArrayItems.Add(new XmlArrayItemAttribute("CaseInfo", typeof(CaseInfoTaskDefinition)));
                _taskAttributes.XmlArrayItems.Add(new XmlArrayItemAttribute("Matter", typeof(MatterTaskDefinition)));
                _taskAttributes.XmlArrayItems.Add(new XmlArrayItemAttribute("WebPush", typeof(WebPushTaskDefinition)));
                _taskAttributes.XmlArrayItems.Add(new XmlArrayItemAttribute("SelfService", typeof(SelfServiceTaskDefinition)));
                _taskAttributes.XmlArrayItems.Add(new XmlArrayItemAttribute("Action", typeof(ActionTaskDefinition)));
            }

            return _taskAttributes;
        }
    }

    /// <summary>
    /// Maps the element names inside CreatedMatterDefinition.Receivers to the four receiver
    /// classes.
    /// </summary>
    public static void RegisterXmlOverrides(XmlAttributeOverrides attrOverrides)
    {
        var receivers = new XmlAttributes();
        receivers.XmlArrayItems.Add(new XmlArrayItemAttribute("RegisterReceiver", typeof(MailRegisterReceiverDefinition)));
        receivers.XmlArrayItems.Add(new XmlArrayItemAttribute("EmailReceiver", typeof(MailEmailReceiverDefinition)));
        receivers.XmlArrayItems.Add(new XmlArrayItemAttribute("CaseInfoReceiver", typeof(MailCaseInfoReceiverDefinition)));
        receivers.XmlArrayItems.Add(new XmlArrayItemAttribute("CasePartyReceiver", typeof(MailCasePartyReceiverDefinition)));
        attrOverrides.Add(typeof(CreatedMatterDefinition), "Receivers", receivers);
    }

    private static XmlAttributes _taskAttributes;
    private static XmlSerializer _taskGuideSerializer;
    /// <summary>
    /// Built once with every override: task kinds, receiver kinds and layout elements.
    /// Deserialization goes through TaskGuideSerializerLock.
    /// </summary>
    static public XmlSerializer TaskGuideSerializer
    {
        get
        {
            if (_taskGuideSerializer == null)
            {
                var attrOverrides = new XmlAttributeOverrides();
                attrOverrides.Add(typeof(ProcessDefinition), "Tasks", TaskAttributes);
                RegisterXmlOverrides(attrOverrides);
                PrivaVia.Product.F2.Common.TaskManagement.Fields.Utility.XmlSerializerUtility.RegisterLayoutElementsForXmlParsing(attrOverrides);
                _taskGuideSerializer = new XmlSerializer(typeof(TaskGuideDefinition), attrOverrides);
            }

            return _taskGuideSerializer;
        }
    }

    /// <summary>
    /// The order of steps matters. Scripts are read before GenerateScriptsXml, and field variables
    /// are registered before layouts are parsed. Search templates are linked before validation, and
    /// used fields are extracted only after validation. The checksum comes last because it reads
    /// InfoFieldsXml, SearchTemplatesXml and UsedForms. When throwOnErrors is false, layout errors
    /// are added to errors instead.
    /// </summary>
    public void ParseTaskGuide(string filename, TaskGuideDefinition guide, IEnumerable<TaskGuideDefinition> guides, FormsDefinition forms, InfoFieldsDefinition allInfoFields,
        ModuleDefinitionsContainer moduleDefinitions, out List<CheckError> errors, bool throwOnErrors = true)
    {
        // The write time of the .guide.xml file only; changes to the scripts or forms files do not
        // change it.
        guide.LastModified = File.GetLastWriteTime(filename);

        // Null when the guide has no scripts file.
        guide.Scripts = ParseScripts(guide.Key, filename);

        errors = new List<CheckError>();

        if (!ModulesDisabled && guide.Usings.Count > 0)
        {
            moduleDefinitions.CheckFilesExist(guide.Usings, errors);
            ModuleDefinition mergedModuleDefinition = moduleDefinitions.GenerateMergedUsing(guide.Usings, errors);
            guide.TransitiveUsings = mergedModuleDefinition.Usings;
            moduleDefinitions.CheckFilesValid(guide.TransitiveUsings, errors);
            guide.NamedValidators.AddRange(mergedModuleDefinition.NamedValidators);
        }

        // DefaultEmpty lets a fields definition without variables register nothing instead of
        // failing.
        guide.RegisterGlobalFieldsVariables(allInfoFields.Variables.DefaultEmpty());

        ITaskGuideEnvironment env = new TaskGuideEnvironment(guide, allInfoFields, forms, guides);
        ParseLayouts(guide, env, errors, throwOnErrors);

        //Update and copy fields definition for searchtemplates
        //Implementation only copies reference from guide search template reference to fieldsdefinition.
        //Any template defined in a guide will not be properly registered on case server
        //In case this is proven to be needed, the send schema and cabinet.Server.UIAccess.SendCaseSearchCommand needs to be changed accordingly
        foreach (TaskGuideSearchTemplateDefinition searchTemplate in guide.SearchTemplates?.SearchTemplates.DefaultEmpty() ?? Enumerable.Empty<TaskGuideSearchTemplateDefinition>())
        {
            // A missing template throws ValidationException whatever throwOnErrors says.
            InfoFieldsSearchTemplateDefinition fieldsSearchTemplate = allInfoFields.SearchTemplates.DefaultEmpty().FirstOrDefault(t => t.Name == searchTemplate.Name);
            if (fieldsSearchTemplate == null) throw new ValidationException(
                $"Search template named '{searchTemplate.Name}' in task guide '{guide.Key}' could not be found in any fields definition file.");

            searchTemplate.CopyFieldDefinitionValues(fieldsSearchTemplate); // Reference copying
        }

        GuideValidator.Validate(env, errors, throwOnErrors);

        // Must run after validation and before GenerateInfoFieldsXml, which serializes exactly
        // this trimmed set.
        InfoFieldsDefinition usedFields = ExtractUsedInfoFields(allInfoFields, env);
        guide.RegisterUsedFieldVariables(usedFields);
        ExtractUsedForms(env, forms);

        GenerateLayoutXml(guide);
        GenerateInfoFieldsXml(usedFields, env);
        GenerateScriptsXml(guide);
        GenerateSearchTemplatesXml(guide, allInfoFields);

        // Computed last because it hashes the XML produced just above.
        guide.Checksum = CalculateGuideCheckSum(guide, filename);
    }

    /// <summary>
    /// A single args object is shared by the process and the guide info data, so errors from both
    /// accumulate. When throwing, they are combined into one ValidationException; otherwise each
    /// becomes a CheckError in errors.
    /// </summary>
    private void ParseLayouts(TaskGuideDefinition guide, ITaskGuideEnvironment env, List<CheckError> errors, bool throwOnException)
    {
        var args = new ParseLayoutArgs
        {
            InfoFields = env.AllInfoFields,
            GuideVars = GetInfoFieldsGuideVarReference(guide),
            AddWritableToReadOnly = guide.AddWritableToReadOnly,
            IsReadOnlyContext = false,
            ListScopes = new Stack<InfoFieldDefinition>(),
            LayoutReadonly = new List<string>(),
            Errors = new List<string>(),
            ContextDescription = "task guide"
        };

        guide.Process.ParseLayouts(args);
        guide.GuideInfoData.ParseLayouts(args);

        if (args.Errors.Count > 0)
        {
            var exception = new ValidationException("Validation error");

            foreach (string error in args.Errors)
            {
                if (throwOnException)
                    exception.Errors.Add(new Error(FormatedString.FromLocalized(error)));
                else
                    errors.Add(new CheckError(error));
            }
            if (throwOnException)
                throw exception;
        }
    }

    /// <summary>
    /// Builds the guide-variable scopes seen by layout parsing. The "" scope holds the guide's
    /// top-level variables, and each record type gets a scope keyed by the type it extends.
    /// Distinct by Name runs before ToDictionary so that duplicate names keep their first entry
    /// instead of throwing.
    /// </summary>
    private GuideVarReferences GetInfoFieldsGuideVarReference(TaskGuideDefinition guide)
    {
        var varNameEqualityComparer = EqualityComparers.FromValueSelector<VariableDefinition>(v => v.Name);
        var refs = new GuideVarReferences
        {
            Scopes = new Dictionary<string, ScopeDeclaration>()
        };
        // Top scope
        refs.Scopes.Add("", new ScopeDeclaration
        {
            Name = "",
            GuideVars = guide.Variables?.VariableItems?.Distinct(varNameEqualityComparer).Select(v => new GuideVarReference
            {
                Name = v.Name,
                Type = v.Type,
                Title = v.Title
            }).ToDictionary(i => i.Name) ?? new Dictionary<string, GuideVarReference>()
        });

        // Record scope(s)
        foreach (var recordDef in guide.Types.Records)
        {
            // Only the first record for a given Extends value with any named variables creates a
            // scope. For example, of two records extending Person, only the first one's variables
            // are visible; records with no named variables add no scope.
            if (!refs.Scopes.ContainsKey(recordDef.Extends) && recordDef.NamedVariables.Any())
                refs.Scopes.Add(recordDef.Extends, new ScopeDeclaration
                {
                    Name = recordDef.Extends,
                    GuideVars = recordDef.NamedVariables.Distinct(varNameEqualityComparer).Select(v => new GuideVarReference
                    {
                        Name = v.Name,
                        Type = v.Type,
                        Title = v.Title
                    }).ToDictionary(i => i.Name)
                });
        }

        return refs;
    }

    private void GenerateLayoutXml(TaskGuideDefinition guide)
    {
        guide.GenerateLayoutXml();
    }

    /// <summary>
    /// Stores the serialized trimmed fields with an MD5 digest. Content also feeds the guide
    /// checksum.
    /// </summary>
    private void GenerateInfoFieldsXml(InfoFieldsDefinition usedFields, ITaskGuideEnvironment env)
    {
        var infoFieldsSerializer = XmlSerializerSingleton.GetOrInstantiateXmlSerializer(typeof(InfoFieldsDefinition));
        using (var textWriter = new StringWriter())
        {
            infoFieldsSerializer.Serialize(textWriter, usedFields);

            var xmlString = textWriter.ToString();
            env.Guide.InfoFieldsXml = new XmlDBDetails
            {
                Content = xmlString,
                Md5 = MD5Base64.CalculateMD5String(xmlString)
            };
        }
    }

    /// <summary>
    /// ScriptsXml is cleared to null when the guide has no scripts, so no stale value from an
    /// earlier parse remains.
    /// </summary>
    private void GenerateScriptsXml(TaskGuideDefinition guide)
    {
        if (guide.Scripts == null)
        {
            guide.ScriptsXml = null;
        } 
        else
        {
            var scriptsSerializer = XmlSerializerSingleton.GetOrInstantiateXmlSerializer(typeof(TaskScriptsDefinition));
            using (var textWriter = new StringWriter())
            {
                scriptsSerializer.Serialize(textWriter, guide.Scripts);

                var xmlString = textWriter.ToString();
                guide.ScriptsXml = new XmlDBDetails
                {
                    Content = xmlString,
                    Md5 = MD5Base64.CalculateMD5String(xmlString)
                };
            }
        }
    }

    /// <summary>
    /// Same pattern as GenerateScriptsXml: null templates clear the XML; otherwise it is serialized
    /// with an MD5 digest.
    /// </summary>
    private void GenerateSearchTemplatesXml(TaskGuideDefinition guide, InfoFieldsDefinition allInfoFields)
    {
        if (guide.SearchTemplates == null)
        {
            guide.SearchTemplatesXml = null;
        } 
        else
        {
            var searchTemplatesSerializer = XmlSerializerSingleton.GetOrInstantiateXmlSerializer(typeof(TaskGuideSearchTemplatesDefinition));
            using (var textWriter = new StringWriter())
            {
                searchTemplatesSerializer.Serialize(textWriter, guide.SearchTemplates);

                var xmlString = textWriter.ToString();
                guide.SearchTemplatesXml = new XmlDBDetails
                {
                    Content = xmlString,
                    Md5 = MD5Base64.CalculateMD5String(xmlString)
                };
            }
        }
    }

    /// <summary>
    /// Resolves the schema in SchemaPath and labels the reader, for example "forms.xsd parser".
    /// </summary>
    public XmlReaderSettings CreateXmlReaderSettings(string schemaName)
    {
        return CreateXmlReaderSettings(schemaName, SchemaPath, schemaName + " parser");
    }

    /// <summary>
    /// Cached copy of the serializer from XmlSerializerSingleton, used under ScriptsSerializerLock.
    /// </summary>
    static XmlSerializer _scriptsSerializer;
    static XmlSerializer ScriptsSerializer
    {
        get
        {
            if (_scriptsSerializer == null)
            {
                _scriptsSerializer = XmlSerializerSingleton.GetOrInstantiateXmlSerializer(typeof(TaskScriptsDefinition));
            }

            return _scriptsSerializer;
        }
    }

    /// <summary>
    /// Finds the scripts file by text replacement on the whole path, for example
    /// C:\g\Intake.guide.xml becomes C:\g\Intake.scripts.xml. Every occurrence of the guide file
    /// name in the path is replaced.
    /// </summary>
    private bool HasScript(string guideKey, string guidePath)
    {
        string guideFileNameExt = guideKey + ".guide.xml";
        string scriptFileNameExt = guideKey + ".scripts.xml";

        string scriptFilePath = guidePath.Replace(guideFileNameExt, scriptFileNameExt);

        return File.Exists(scriptFilePath);
    }

    /// <summary>
    /// Groups by bare file name and keeps the last enumerated path. A name that appears in several
    /// subfolders is therefore checked only once, in one of those folders.
    /// </summary>
    public HashSet<string> GetGuidesWithScripts()
    {
        var guides = Directory.EnumerateFiles(DirectoryPath, "*.guide.xml", SearchOption.AllDirectories)
            .GroupBy(filepath => Path.GetFileName(filepath))
            .ToDictionary(g => g.Key, g => g.Last());

        var guidesWithScripts = new HashSet<string>();
        string guideKey;

        foreach (var guide in guides.Keys)
        {
            guideKey = guide.Substring(0, guide.Length - FileExtension.Length);
            if (HasScript(guideKey, guides[guide]))
                guidesWithScripts.Add(guideKey);
        }
        Logger.Debug($"Found {guides.Count} *{FileExtension} files of which {guidesWithScripts.Count} have *.scripts.xml files. Looking in path {DirectoryPath}.");
        return guidesWithScripts;
    }

    /// <summary>
    /// Locates the scripts file beside the guide in the same way as HasScript. Returns null when no
    /// file exists.
    /// </summary>
    public TaskScriptsDefinition ParseScripts(string guideKey, string guidePath)
    {
        TaskScriptsDefinition scripts = null;

        var settings = CreateXmlReaderSettings("scripts.xsd");

        var guideFileNameExt = guideKey + ".guide.xml";
        var scriptsFileNameExt = guideKey + ".scripts.xml";

        var scriptsFilePath = guidePath.Replace(guideFileNameExt, scriptsFileNameExt);
        if (File.Exists(scriptsFilePath))
        {
            scripts = Deserialize<TaskScriptsDefinition>(scriptsFilePath, ScriptsSerializer, ScriptsSerializerLock, settings);
            // Only the bare file name is kept, not the folder.
            scripts.FileName = scriptsFileNameExt;
            
            // Internal Validating
            ScriptsValidation.ValidateInternal(scripts);
        } 

        return scripts;
    }

    /// <summary>
    /// Collects forms named in anonymous-variable expressions, at guide level and in each record's
    /// context, plus the form keys the guide references directly. Identifiers are matched against
    /// existing form keys before lookup; keys from GetReferencedFormKeys are passed to GetForm
    /// unchecked. Distinct uses FormDefinition's own equality.
    /// </summary>
    public void ExtractUsedForms(ITaskGuideEnvironment env, FormsDefinition allForms)
    {
        var usedForms = new List<FormDefinition>();

        // Which forms do we need to work with?
        var usedIdentifiers = new HashSet<IdentifierReference>();
        env.Guide.AnonymousVariables.DoForEach(av => env.Guide.VarUtil.GetIdentifiersFromExpression(av.Value, usedIdentifiers, env.GetCaseReferences(null)));
        env.Guide.Types.Records.ForEach(r => r.AnonymousVariables.DoForEach(av => env.Guide.VarUtil.GetIdentifiersFromExpression(av.Value, usedIdentifiers, env.GetCaseReferences(r.Extends))));
        foreach (var id in usedIdentifiers)
        {
            // Only identifiers with the Forms prefix whose name equals a form key count as form
            // uses.
            if (id.Prefix == "Forms" && allForms.Forms.Any(f => f.Key == id.Name))
            {
                usedForms.Add(allForms.GetForm(id.Name));
            }
        }

        var forms = env.Guide.GetReferencedFormKeys();
        foreach (var f in forms)
            usedForms.Add(allForms.GetForm(f));

        usedForms = usedForms.Distinct().ToList();
        env.Guide.UsedForms = new FormsDefinition { Forms = usedForms };
    }

    /// <summary>
    /// Cuts the shared fields definition down to what the guide uses. It finds used variables by
    /// repeating passes to a fixed point, then used fields, then the closure of types over sets,
    /// records and lists. Results are sorted by name so the serialized XML, its MD5 and the
    /// checksum do not depend on discovery order.
    /// </summary>
    public InfoFieldsDefinition ExtractUsedInfoFields(InfoFieldsDefinition allInfoFields, ITaskGuideEnvironment env)
    {
        var usedFields = new InfoFieldsDefinition();
        var usedIdentifiers = env.Guide.GetUsedIdentifiers(env);

        // Handle variables that depend on variables that are used
        bool hasDependentVariables;
        var usedVariablesByNameDict = new Dictionary<string, FieldsVariableDefinition>();
        // Repeats until a pass adds nothing. For example, if the guide uses A and A's expression
        // uses B, pass 1 adds A and B's identifier, pass 2 adds B, and pass 3 adds nothing and
        // stops.
        do
        {
            hasDependentVariables = false;
            foreach (var variable in allInfoFields.Variables)
            {
                if (!usedVariablesByNameDict.ContainsKey(variable.Name) && usedIdentifiers.Contains(new IdentifierReference(variable.Name, InfoFieldDefinition.ReferenceType.Direct)))
                {
                    env.Guide.VarUtil.GetIdentifiersFromExpression(variable.Value, usedIdentifiers, env.GetCaseReferences());
                    usedVariablesByNameDict.Add(variable.Name, variable);
                    hasDependentVariables = true;
                }
            }
        } while (hasDependentVariables);
        usedFields.Variables = usedVariablesByNameDict.Values.ToList();

        // Handle Info Fields: used and used new types
        usedFields.Fields = new List<InfoFieldDefinition>();
        foreach (var field in allInfoFields.Fields)
        {
            // Direct is tested first, so a field used both ways keeps the shared definition as
            // Direct.
            if (usedIdentifiers.Contains(new IdentifierReference(field.Name, InfoFieldDefinition.ReferenceType.Direct)))
            {
                usedFields.Fields.Add(field);
            }
            else if (usedIdentifiers.Contains(new IdentifierReference(field.Name, InfoFieldDefinition.ReferenceType.Indirect)))
            {
                // An indirect-only use gets a copy marked Indirect, leaving the shared definition
                // in allInfoFields unchanged.
                var infoField = new InfoFieldDefinition(field);
                infoField.ExpressionReferenceType = InfoFieldDefinition.ReferenceType.Indirect;
                usedFields.Fields.Add(infoField);
            }
        }

        // Let's gather all type names that are referenced by include definitions, in order to use it as point of start for gathering all type names
        var usedTypeNames = new HashSet<string>();
        foreach (var field in usedFields.Fields)
        {
            usedTypeNames.Add(field.Type);
        }

        foreach (var variable in usedFields.Variables)
        {
            usedTypeNames.Add(variable.Type);
        }

        foreach (var usedIdentifier in usedIdentifiers)
        {
            if (allInfoFields.TypeLookup.ContainsKey(usedIdentifier.Name))
                usedTypeNames.Add(usedIdentifier.Name);
        }

        // Adds the types of the guide's own named variables that the guide actually references.
        usedTypeNames = usedTypeNames.Union(
                            env.Guide.DistinctNamedVarsWithoutFieldsVariables
                            .Where(@var => usedIdentifiers.Contains(new IdentifierReference(@var.Key)))
                            .Select(@var => @var.Value.GetVarType())
                            ).ToHashSet();

        // Every record's base type is kept, whether or not it is referenced.
        foreach (var recordDef in env.Guide.Types.Records)
            usedTypeNames.Add(recordDef.Extends);

        // Add predefined environment type names
        usedTypeNames.AddRange(PredefinedEnvironmentFactory.GetCustomTypeNames(usedIdentifiers));

        // No more given type names
        var currentTypeNames = usedTypeNames.ToList();

        // For each new type name, let's add its type descendants to the list of names, until no more types are added 
        var newTypeNames = new List<string>();
        // Expands one round at a time: a set adds its enum type, a list adds its record type, and
        // a record adds its member, variable and field types. The loop ends when a round yields no
        // new names.
        while (currentTypeNames.Any())
        {
            newTypeNames = new List<string>();
            foreach (string name in currentTypeNames)
            {
                var type = allInfoFields.TypeLookup[name];

                var setType = type as SetTypeDefinition;
                if (setType != null)
                {
                    usedTypeNames.Add(setType.EnumType);
                    newTypeNames.Add(setType.EnumType);
                }
                else
                {
                    var recordType = type as RecordTypeDefinition;
                    if (recordType != null)
                    {
                        // Also adds to usedFields the variables and fields the record uses, so the
                        // lists can grow inside this loop.
                        var newNames = ExtractUsedInfoFieldsFromRecord(recordType, usedTypeNames,
                            usedFields, allInfoFields, env);
                        newTypeNames.AddRange(newNames);
                    }
                    else
                    {
                        var listType = type as ListTypeDefinition;
                        if (listType != null)
                        {
                            if (!usedTypeNames.Contains(listType.RecordType))
                            {
                                usedTypeNames.Add(listType.RecordType);
                                newTypeNames.Add(listType.RecordType);
                            }
                        }
                        else
                        {
                            // Nothing to do cause its a type with no other type dependency
                        }
                    }
                }
            }
            currentTypeNames = newTypeNames;
        }
        
        // A template is copied only when its name appears among the used identifiers.
        foreach (var st in allInfoFields.SearchTemplates)
        {
            if (IdentifierReferenceHelpers.Contains(usedIdentifiers, st.Name))
                usedFields.SearchTemplates.Add(new InfoFieldsSearchTemplateDefinition(st));
        }

        usedFields.Fields = usedFields.Fields.OrderBy(ifd => ifd.Name).ToList();
        usedFields.Variables = usedFields.Variables.OrderBy(v => v.Name).ToList();
        usedFields.Types = (from itd in allInfoFields.Types
                            where usedTypeNames.Contains(itd.Name)
                            orderby itd.Name
                            select itd).ToList();
        return usedFields;
    }

    /// <summary>
    /// Returns only the type names this call adds to usedTypeNames, which drive the caller's next
    /// round. Along the way it adds to usedInfoFields the field variables and fields used by the
    /// record type's variables and by the guide record that extends it.
    /// </summary>
    public List<string> ExtractUsedInfoFieldsFromRecord(RecordTypeDefinition recordType, HashSet<string> usedTypeNames, InfoFieldsDefinition usedInfoFields, InfoFieldsDefinition allInfoFields, ITaskGuideEnvironment env)
    {
        var newTypeNames = new List<string>();

        // Adds a name at most once and reports it as new only the first time.
        void AddTypeName(string name)
        {
            if (!usedTypeNames.Contains(name))
            {
                usedTypeNames.Add(name);
                newTypeNames.Add(name);
            }
        }

        // Which identifiers did we use in the record's members and members variables?
        var usedIdentifiers = new HashSet<IdentifierReference>();
        // Names declared by the record itself; below they hide field variables of the same name.
        var names = new HashSet<string>();
        foreach (var member in recordType.Members)
        {
            names.Add(member.Name);
            AddTypeName(member.Type);
        }
        foreach (var variable in recordType.Variables)
        {
            names.Add(variable.Name);
            AddTypeName(variable.Type);
            env.Guide.VarUtil.GetIdentifiersFromExpression(variable.Value, usedIdentifiers, env.GetCaseReferences(recordType.Name));
        }

        // Which identifiers did we use in the record's self-contained named variables in the guide?
        RecordDefinition guideRecord = env.Guide.Types.Records.FirstOrDefault(r => r.Extends == recordType.Name);
        if (guideRecord != null)
        {
            foreach (VariableBaseDefinition var in guideRecord.NamedVars)
            {
                names.Add(var.Name);
                if (var is VariableDefinition varDef)
                {
                    AddTypeName(varDef.Type);
                }

                env.Guide.VarUtil.GetIdentifiersFromExpression(var.GetExpressionString(), usedIdentifiers, env.GetCaseReferences(recordType.Name));
            }
        }

        // Handle variables that depend on variables that are used
        bool hasDependentVariables;
        do
        {
            hasDependentVariables = false;
            foreach (var variable in allInfoFields.Variables)
            {
                // Skips record-local names and variables already collected, so the loop cannot add
                // the same variable twice.
                if (!names.Contains(variable.Name) &&
                    !usedInfoFields.Variables.Any(v => v.Name == variable.Name) && usedIdentifiers.Contains(new IdentifierReference(variable.Name, InfoFieldDefinition.ReferenceType.Direct)))
                {
                    env.Guide.VarUtil.GetIdentifiersFromExpression(variable.Value, usedIdentifiers, env.GetCaseReferences());
                    usedInfoFields.Variables.Add(variable); 
                    AddTypeName(variable.Type);
                    hasDependentVariables = true;
                }
            }
        } while (hasDependentVariables);

        // Handle Info Fields: used and used new types
        var orderedReferencedUsedIdentifiers = usedIdentifiers.ToList();
        // Iterates over a copy because matching identifiers are removed from usedIdentifiers
        // inside the loop.
        foreach (var usedIdentifier in orderedReferencedUsedIdentifiers)
        {
            var infoField = allInfoFields.FieldLookup[usedIdentifier.Name];
            // A null lookup means the identifier is not an info field.
            if (infoField == null)
            {
                continue; // Variable/Record/Settings field -> will be added during runtime
            }
            // Removal leaves only non-field identifiers for the type-name pass below.
            usedIdentifiers.Remove(usedIdentifier);
            var alreadyDefinedInfoField = usedInfoFields.Fields.FirstOrDefault(f => f.Name == usedIdentifier.Name);
            if (alreadyDefinedInfoField != null)
            {
                // A use can change Indirect to Direct but never the reverse; an already Indirect
                // entry is a copy, so changing it does not touch the shared definition.
                if (alreadyDefinedInfoField.ExpressionReferenceType == InfoFieldDefinition.ReferenceType.Indirect && 
                    usedIdentifier.Type == InfoFieldDefinition.ReferenceType.Direct)
                    alreadyDefinedInfoField.ExpressionReferenceType = InfoFieldDefinition.ReferenceType.Direct;
            } 
            else if (usedIdentifier.Type == InfoFieldDefinition.ReferenceType.Direct)
            {
                usedInfoFields.Fields.Add(infoField);
                AddTypeName(infoField.Type);
            } else if (usedIdentifier.Type == InfoFieldDefinition.ReferenceType.Indirect)
            {
                var infoFieldClone = new InfoFieldDefinition(infoField);
                infoFieldClone.ExpressionReferenceType = InfoFieldDefinition.ReferenceType.Indirect;
                usedInfoFields.Fields.Add(infoFieldClone);
                AddTypeName(infoFieldClone.Type);
            }
        }

        // Let's gather all type names that are referenced by the remaining identifiers (Ex: built-ins)
        foreach (var usedIdentifier in usedIdentifiers)
        {
            // These names go into usedTypeNames but not newTypeNames, so the caller does not
            // expand their dependencies.
            if (allInfoFields.TypeLookup.ContainsKey(usedIdentifier.Name))
                usedTypeNames.Add(usedIdentifier.Name);
        }

        return newTypeNames;
    }

    /// <summary>
    /// Plain FormsDefinition serializer, built once and used under FormsSerializerLock.
    /// </summary>
    static XmlSerializer _formsSerializer = null;
    static XmlSerializer FormsSerializer
    {
        get
        {
            if (_formsSerializer == null)
            {
                _formsSerializer = new XmlSerializer(typeof(FormsDefinition));
            }

            return _formsSerializer;
        }
    }

    /// <summary>
    /// The whole body runs under FormsParserLock. A cache hit returns CachedForms with an empty
    /// errors list, so only the call that builds the cache sees the errors. When throwOnException
    /// is false, a failing file is recorded and the remaining files are still read. Field
    /// definitions are loaded only when none are passed in.
    /// </summary>
    public FormsDefinition ParseForms(bool throwOnException, out List<FormsValidator.Error> errors, InfoFieldsDefinition allInfoFields = null)
    {
        lock(FormsParserLock)
        {
            errors = new List<FormsValidator.Error>();
            var forms = CachedForms;
            if (forms == null)
            {
                forms = new FormsDefinition { Forms = new List<FormDefinition>() };
                if (allInfoFields == null)
                    allInfoFields = new InfoFieldsParsing.InfoFieldsParser(TaskManagementReferenceTypes.CaseOnly, throwOnException).GetCollection().Items.ElementAt(0);

                var settings = CreateXmlReaderSettings("forms.xsd");
                
                if (Directory.Exists(DirectoryPath))
                {
                    foreach (var filename in Directory.EnumerateFiles(DirectoryPath, "*.forms.xml", SearchOption.AllDirectories))
                    {
                        Logger.Debug("Parse forms file '" + filename + "'.");
                        try
                        {
                            var partialFormsDefinition = ParseFormFile(filename, settings);
                            var shortenedFilename = Path.GetFileName(filename);
                            // Each form records the bare name of its source file.
                            partialFormsDefinition.Forms.ForEach(form => form.FileName = shortenedFilename);

                            forms.Forms.AddRange(partialFormsDefinition.Forms);
                        }
                        catch (Exception e)
                        {
                            if (throwOnException)
                                throw;
                            else
                                errors.Add(new FormsValidator.Error { Message = e.Message, Filename = filename });
                        }
                    }

                    try
                    {
                        errors.AddRange(FormsValidator.Validate(forms, allInfoFields, throwOnException));
                    }
                    catch (Exception e)
                    {
                        if (throwOnException)
                            throw;
                        else
                            errors.Add(new FormsValidator.Error { Message = e.Message });
                    }
                }

                // Cached even when errors were collected or the directory is missing, so later
                // calls return the same set until the cache is cleared. A rethrown exception
                // leaves the cache unset.
                CachedForms = forms;
                Logger.Info("Cache for task guide forms has been (re)constructed");
            }

            return forms;
        }
    }

    private FormsDefinition ParseFormFile(string filename, XmlReaderSettings settings)
    {
        return Deserialize<FormsDefinition>(filename, FormsSerializer, FormsSerializerLock, settings);
    }

    /// <summary>
    /// Static locks shared by all instances: one per serializer, plus one for building the forms
    /// cache.
    /// </summary>
    static object TaskGuideSerializerLock = new object();
    static object ScriptsSerializerLock = new object();
    static object FormsSerializerLock = new object();
    static object FormsParserLock = new object();

    /// <summary>
    /// Hashes everything a compiled guide depends on: the raw guide file, the trimmed fields XML,
    /// the build id, the scripts file if present, the search templates XML, the used forms and the
    /// settings hash. Any change in these gives a new checksum. InfoFieldsXml must already be set.
    /// </summary>
    string CalculateGuideCheckSum(TaskGuideDefinition guide, string guideFileName)
    {
        var sha1 = SHA1.Create();
        var checkSumGenerator = new CheckSumGenerator(sha1, "TaskGuide");
        checkSumGenerator.AddToRunningHash(File.ReadAllText(guideFileName), "TaskGuideFile")
            .AddToRunningHash(guide.InfoFieldsXml.Content, "InfoFields")
            .AddToRunningHash(CurrentBuildID, "BuildId");
        
        
        if (!ModulesDisabled)
        {
            foreach (string usingKey in guide.TransitiveUsings)
            {
                string checkSum = ModulesParser.GetCheckSumFromKey(usingKey);
                if (checkSum != null)
                    checkSumGenerator.AddToRunningHash(checkSum, "Module_" + usingKey);
            }
        }

        // Add scripts
        var scriptsFilePath = guideFileName.Replace(".guide.xml", ".scripts.xml");
        // The scripts path is found by replacing the extension in the full path.
        if (System.IO.File.Exists(scriptsFilePath))
            checkSumGenerator.AddToRunningHash(File.ReadAllText(scriptsFilePath), "Scripts");

        if (guide.SearchTemplatesXml != null)
            checkSumGenerator.AddToRunningHash(guide.SearchTemplatesXml.Content, "SearchTemplates");
            
        // Need to recompile if forms have changed
        var forms = guide.UsedForms;
        // UsedForms is serialized again here, so a changed form used by the guide changes its
        // checksum.
        var xmlSerializer = new XmlSerializer(typeof(FormsDefinition));
        string xmlString = "";
        using (var stringWriter = new StringWriter())
        {
            using (var writer = XmlWriter.Create(stringWriter))
            {
                xmlSerializer.Serialize(writer, forms);
                xmlString = stringWriter.ToString();
            }
        }
        checkSumGenerator.AddToRunningHash(xmlString, "Forms")
            .AddToRunningHash(AppSettingCheckSum, "AppSettingsCheckSum", false);

        return checkSumGenerator.GenerateHash();
    }

    /// <summary>
    /// Hashes five settings through their ToString values. Any change makes ParseIfNotCached
    /// reparse and changes every guide checksum.
    /// </summary>
    string CalculateAppSettingCheckSum() 
    {
        var sha1 = SHA1.Create();
        return new CheckSumGenerator(sha1, "TaskGuideAppSettings")
            .AddToRunningHash(TaskGuideParsingAppSettings.DefaultTaskGuideLayoutVersion.Value.ToString(), "DefaultTaskGuideLayoutVersion", false)
            .AddToRunningHash(TaskGuideParsingAppSettings.DefaultTransactionalTaskExecution.Value.ToString(), "DefaultTransactionalTaskExecution", false)
            .AddToRunningHash(TaskGuideParsingAppSettings.DefaultTextRenderingEngine.Value.ToString(), "DefaultTextRenderingEngine", false)
            .AddToRunningHash(TaskManagementAppSettings.AddWritableToReadOnly.Value.ToString(), "AddWritableToReadOnly", false)
            .AddToRunningHash(NgDPAppSettings.MainDocument.Value.ToString(), "MainDocument", false)
            .GenerateHash();
    }

    /// <summary>
    /// Base64 of the SHA1 hash of the UTF-8 bytes of text.
    /// </summary>
    public static string ToSha1(SHA1 sha1, string text)
    {
        return Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)));
    }

    /// <summary>
    /// The scripts of the guide with the given key, as read from its *.scripts.xml file; null when
    /// the guide has none.
    /// </summary>
    public TaskScriptsDefinition GetScripts(string guideKey)
    {
        // Scripts was filled by ParseScripts while the guide was parsed.
        return GetElement(guideKey).Scripts;
    }
}
}
