/*
 * Finds the first dossier under a task guide instance's case that satisfies a condition
 * expression, and checks the ExecuteOn settings of item-action definitions. FindDossierWhere
 * parses the condition once to learn which root scopes (Field, Dossier, MergeData) and which
 * Dossier.ExtensionData members it references. It then builds only those environments. The field
 * environment is computed once and shared by every dossier. Dossier and merge data values are
 * rebuilt per dossier, with their record types declared on a fresh child scope. Static helpers
 * expose the field names a condition uses and the identifiers each scope allows during validation.
 */
using static PrivaVia.Cabinet.Server.Log.LogDB;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Castle;
using PrivaVia.F2;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.UIRulesExtensions;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.Utility;
using log4net;
using System.Diagnostics;
using static PrivaVia.F2.UIRules.Utility.DotDependencyCalculator;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;

public class RelatedItemActionsHelper
{
    /// <summary>
    /// One logger for the class; it records evaluation failures, timeouts and per-dossier match
    /// results.
    /// </summary>
    protected static readonly ILog Logger = LogManager.GetLogger(typeof(RelatedItemActionsHelper));

    /// <summary>
    /// Root names a condition can start with, e.g. Field.X or Dossier.Title; they are also the keys
    /// of the environment dictionary handed to the evaluator.
    /// </summary>
    private const string Scope_Field = "Field";
    private const string Scope_MergeData = "MergeData";
    private const string Scope_Dossier = "Dossier";

    private const string DossierScope_ExtensionData = "ExtensionData";

    // Basic dossier
    private const string Dossier_Id = "Id";
    /// <summary>
    /// Members of the Dossier record exposed to conditions; GetDossierEnvironment fills them and
    /// GetPossibleIdentifiersForValidation lists them, so the two places must stay in step.
    /// </summary>
    private const string Dossier_MatterNumber = "MatterNumber";
    private const string Dossier_Title = "Title";
    private const string Dossier_Type = "Type";
    private const string Dossier_AccessLevel = "AccessLevel";
    private const string Dossier_Journalized = "Journalized";
    private const string Dossier_Status = "Status";
    private const string Dossier_ResponsiblePartyNo = "ResponsiblePartyNo";
    private const string Dossier_ExternalAccess = "ExternalAccess";
    // Dossier Document Type
    private const string Type_Internal = "Internal";
    private const string Type_Inbound = "Inbound";
    private const string Type_Outbound = "Outbound";
    private const string Type_BOMSubmission = "BOMSubmission";
    private const string Type_BOMReply = "BOMReply";
    // Dossier AccessType
    private const string Access_Involved = "Involved";
    private const string Access_Unit = "Unit";
    private const string Access_All = "All";
    private const string Status_InProgress = "InProgress";
    private const string Status_Closed = "Closed";
    private const string ExternalAccessCode_Open = "Open";
    private const string ExternalAccessCode_PartlyOpen = "PartlyOpen";
    private const string ExternalAccessCode_Closed = "Closed";

    /// <summary>
    /// Resolved from the container on every access; CurrentUserInfo below is what
    /// GetDossierResponsiblePartyNo passes on.
    /// </summary>
    public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
    private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
    private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

    private F2DossierHandler DossierHandler { get; set; }
    private Extensions.ExtensionDataHandler ExtensionDataHandler { get; set; }
    private EnumTypeItemsHandler EnumTypeItemsHandler { get; set; }
    private TaskGuideHandler TaskGuideHandler { get; set; }
    private TaskGuideFieldsService TaskGuideFieldsService { get; set; }
    private TaskManagementService TaskManagementService { get; set; }
    /// <summary>
    /// Each helper instance creates its own handlers and services.
    /// </summary>
    public RelatedItemActionsHelper()
    {
        DossierHandler = new F2DossierHandler();
        ExtensionDataHandler = new Extensions.ExtensionDataHandler();
        EnumTypeItemsHandler = new EnumTypeItemsHandler();
        TaskGuideHandler = new TaskGuideHandler();
        TaskGuideFieldsService = new TaskGuideFieldsService();
        TaskManagementService = new TaskManagementService();
    }

    /// <summary>
    /// Gathers the ExecuteOn values from RelatedItemActions, CaseActions and the single CaseAction
    /// into one set. A missing member contributes nothing via the ?. operators, and duplicates
    /// collapse, so callers only learn which values occur, not how often.
    /// </summary>
    private static HashSet<ExecuteOnActions> GetExecuteOnActions(IHaveItemActions definition)
    {
        return Enumerable.Empty<ExecuteOnActions>()
            .ConcatDefaultEmpty(definition.RelatedItemActions?.Select(ria => ria.ExecuteOn))
            .ConcatDefaultEmpty(definition.CaseActions?.Select(ria => ria.ExecuteOn))
            .ConcatDefaultEmpty(definition.CaseAction?.ExecuteOn.AsSingleton())
            .ToHashSet();
    }

    /// <summary>
    /// Adds messages to args.Errors rather than throwing, and appends hereItIs to each message.
    /// Example: a TaskDefinition whose action has ExecuteOn None and another with Save, checked
    /// with hasEditableLayout false, gets two errors. It throws only for a definition type the
    /// switch does not handle.
    /// </summary>
    public static void CheckExecuteOnActions(IHaveItemActions definition, CheckArgs args, string hereItIs, bool hasEditableLayout, bool supportsExecute)
    {
        var ExecuteOnActions = GetExecuteOnActions(definition);
        bool hasNoneExecuteOn = false;
        bool hasOtherExecuteOnsThanNoneAndWebPushAction = false;
        // Both layout and execute flags are evaluated before the switch, so they apply to every
        // definition type unless a case clears them.
        bool hasInvalidExecuteOnForFormCreation = !supportsExecute && ExecuteOnActions.Contains(Cabinet.Server.Server.TaskManagement.ExecuteOnActions.FormCreation);
        bool hasInvalidExecuteOnForSave = !hasEditableLayout && ExecuteOnActions.Contains(Cabinet.Server.Server.TaskManagement.ExecuteOnActions.Save);

        switch (definition)
        {
            // For both web push definition types, only None and WebPushAction are accepted. The
            // FormCreation check is cleared here, while the Save check still applies.
            case ActionTaskWebPushDefinition:
            case WebPushTaskDefinition.Action:
                // web push task item actions may not have an ExecuteOn. Should default to WebPushActions
                hasOtherExecuteOnsThanNoneAndWebPushAction = ExecuteOnActions.Any(eon => eon != Cabinet.Server.Server.TaskManagement.ExecuteOnActions.None && eon != Cabinet.Server.Server.TaskManagement.ExecuteOnActions.WebPushAction);
                hasInvalidExecuteOnForFormCreation = false;
                break;
            // For task definitions, None counts as a missing attribute; any other value passes
            // this branch and is judged only by the two checks above.
            case TaskDefinition:
                // ExecuteOn always needs to be specified
                hasNoneExecuteOn = ExecuteOnActions.Contains(Cabinet.Server.Server.TaskManagement.ExecuteOnActions.None);
                break;
            // A new IHaveItemActions implementation needs its own case here; otherwise every check
            // of it throws.
            default:
                throw new NotImplementedException($"Unimplemented check of ExecuteOn for type {definition.GetType()}");
        }
        
        // The four checks are independent, so a single call can add several errors.
        if (hasOtherExecuteOnsThanNoneAndWebPushAction)
            args.Errors.Add(new($"ExecuteOn not allowed in RelatedItemAction/CaseAction in " + hereItIs));
        if (hasNoneExecuteOn)
            args.Errors.Add(new($"ExecuteOn attribute is missing in RelatedItemAction/CaseAction in " + hereItIs));
        if (hasInvalidExecuteOnForFormCreation)
            args.Errors.Add(new($"ExecuteOn=Execute not allowed in RelatedItemAction/CaseAction in " + hereItIs));
        if (hasInvalidExecuteOnForSave)
            args.Errors.Add(new($"ExecuteOn=Save only allowed when the task has a layout. Found in RelatedItemAction/CaseAction in " + hereItIs));
    }

    /// <summary>
    /// Returns null when the case has no dossiers, when none matches, or when the time limit stops
    /// the search. Otherwise it returns the first matching dossier in the order DossierListSearch
    /// gives them.
    /// </summary>
    public F2Dossier FindDossierWhere(string condition, TaskGuideInstance taskGuideInstance)
    {
        long caseNodeId = taskGuideInstance.CaseNodeId;
        F2Dossier dossierMatch = null!;
        // Get all dossiers connected to the case
        var caseNodeCondition = new F2DossierSearchArguments { ParentId = caseNodeId };
        // Searches for dossier headers whose parent is the case node; each one is read in full
        // only inside the loop, just before it is tested.
        var dossierList = DossierHandler.DossierListSearch(caseNodeCondition, -1, LogRequestType.DoNotLogRequestInDB);
        if (dossierList is not null && dossierList.Count > 0)
        {
            // Determine which objects actually needs to exist
            Scope scope = GetIdentifiersFromCondition(condition);
            // A limit of zero or less disables the timeout: the stopwatch is then never started
            // and its elapsed time stays 0. With a limit of 500, a non-matching dossier finished
            // at 620 ms ends the loop. The check runs after each evaluation, so the first dossier
            // is always tested.
            var maxTimeToFindDossierInMilliseconds = (long)TaskManagementAppSettings.MaxTimeToFindDossierForRelatedItemActionsInMilliseconds;
            var stopWatch = new Stopwatch();
            if (maxTimeToFindDossierInMilliseconds > 0)
            {
                stopWatch.Start();
            }

            // Declarations default to case-only references and are replaced by the task guide's
            // full field declarations when the condition uses Field.
            IIdentifierDeclarations declarations = new IdentifierDeclarations(TaskManagementReferenceTypes.CaseOnly);
            Dictionary<string, object>? fieldEnvironment = null;
            InfoFieldsDefinition? infoFields = null;
            // Built once before the loop; the same field dictionary object is added to every
            // dossier's environment.
            if (scope.ContainsScope(Scope_Field))
            {
                //Get environment dictionary and declarations for all variable values
                var fieldInfo = GetFieldEnvironment(taskGuideInstance);
                infoFields = fieldInfo.InfoFields; //We use this to filter the fields a bit. We don't want result fields etc.
                declarations = fieldInfo.IdentifierDeclarations;
                fieldEnvironment = fieldInfo.GlobalCalculationEnvironment;
            }
            //Loop through found dossiers and test whether they match the criteria. Break on first hit.
            foreach (var dossierHeader in dossierList)
            {
                // A child scope per dossier keeps the Dossier and MergeData record types declared
                // for one dossier from carrying over to the next, since their members can differ.
                var innerScopedDecl = declarations.CreateNewScope();
                var dossier = DossierHandler.Read(dossierHeader.NodeId);
                var dictionary = new Dictionary<string, object>();

                //Assemble environment dictionary with all variables to be used
                if (scope.ContainsScope(Scope_Field))
                {
                    // fieldEnvironment was assigned before the loop under this same condition.
                    dictionary.Add(Scope_Field, fieldEnvironment!);
                }
                if (scope.ContainsScope(Scope_Dossier))
                {
                    // Returns the dossier's values and, through recordProperties, their declared
                    // types; both are extended with ExtensionData below when the condition asks
                    // for it.
                    var dossierTitleType = GetDossierEnvironment(dossier, out var recordProperties);
                    var dossiedDotScope = scope[Scope_Dossier];
                    if (dossiedDotScope is not null && dossiedDotScope.ContainsScope(DossierScope_ExtensionData))
                    {
                        // Get extension data property
                        var extensionData = GetDossierExtensionDataEnvironment(dossier);
                        List<Property> extensionDataProperties = [];
                        foreach (var var in extensionData)
                        {
                            // Each extension value is typed by its runtime type name, with null
                            // treated as "string". Values whose type name cannot be parsed get no
                            // declared property but stay in the value dictionary.
                            if (!innerScopedDecl.TryParseTypeName((var.Value?.GetType()?.Name ?? "string"), out var extType))
                                continue;
                            extensionDataProperties.Add(new(var.Key, extType));
                        }
                        
                        // Members the condition references under Dossier.ExtensionData but this
                        // dossier lacks are added as empty strings of string type. For example,
                        // Dossier.ExtensionData.Foo == "x" then compares "" with "x" for such a
                        // dossier.
                        foreach (var item in scope[Scope_Dossier][DossierScope_ExtensionData].LocalIdentifiers)
                        {
                            if (extensionData.ContainsKey(item))
                                continue;
                            extensionData.Add(item, "");
                            extensionDataProperties.Add(new(item, ExpressionType.StringType));
                        }

                        // The ExtensionData record is nested as a member of the Dossier record,
                        // matching the nested dictionary added to the values.
                        RecordType extensionDataType = new("ExtensionDataType", extensionDataProperties);
                        recordProperties.Add(new(DossierScope_ExtensionData, extensionDataType));
                        dossierTitleType.Add(DossierScope_ExtensionData, extensionData);
                    }

                    //Declare specific TaskGuide variables and functions. Dossier - Sagsmappe in UI
                    RecordType recordType = new("DossierType", recordProperties);
                    innerScopedDecl.DeclareProperty(new Property(Scope_Dossier, recordType));

                    dictionary.Add(Scope_Dossier, dossierTitleType);
                }
                if (scope.ContainsScope(Scope_MergeData))
                {
                    //Assemble MergeData environment
                    var mergeDataEnvironment = GetMergeDataEnvironment(dossier, innerScopedDecl, infoFields);
                    dictionary.Add(Scope_MergeData, mergeDataEnvironment);
                }

                // The first match wins and ends the search, so dossier order decides the result
                // when several would match.
                if (IsDossierMatch(condition, dictionary, innerScopedDecl, dossier.NodeId))
                {
                    dossierMatch = dossier;
                    break;
                }
                // The timeout is only checked between dossiers; a slow evaluation is never
                // interrupted.
                var timeElapsed = stopWatch.ElapsedMilliseconds;
                if (maxTimeToFindDossierInMilliseconds > 0 && timeElapsed > maxTimeToFindDossierInMilliseconds)
                {
                    Logger.WarnFormat("Failed to match dossier within time limit, time elapsed = '{0}' ms, case node id '{1}'", timeElapsed, caseNodeId);
                    break;
                }
            }
        }
        return dossierMatch;
    }

    /// <summary>
    /// Parses without declarations or method and class repositories, only to compute dot
    /// dependencies. The result is a Scope tree: root names contain nested scopes, and local
    /// identifiers are the members used under them.
    /// </summary>
    private static Scope GetIdentifiersFromCondition(string condition)
    {
        var expr = ExpressionParser.ParseAndConvert(condition, TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings, null, null, null, null);
        return expr.CalculateDotDependencies();
    }

    /// <summary>
    /// Adds the member names referenced under Field to the caller's set and leaves the set
    /// untouched when the condition never mentions Field.
    /// </summary>
    public static void GetFieldNamesFromCondition(string condition, HashSet<IdentifierReference> fields)
    {
        var identifiers = GetIdentifiersFromCondition(condition);
        if (identifiers.ContainsScope(Scope_Field))
        {
            fields.AddRange(identifiers[Scope_Field].LocalIdentifiers
                .Select(id => new IdentifierReference(id)));
        }
    }

    /// <summary>
    /// Parses the condition again, this time with the per-dossier declarations and the standard
    /// method and class repositories, then evaluates it as a predicate. Any exception from parsing
    /// or evaluation is logged and counts as no match, so one failing dossier does not stop the
    /// search.
    /// </summary>
    private bool IsDossierMatch(string condition, Dictionary<string, object> environment, IIdentifierDeclarations declarations, long dossierNodeId)
    {
        bool isMatch = false; // Default false
        try
        {
            var expr = ExpressionParser.ParseAndConvert(condition, TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings, declarations, TaskManagementStandardMethods.BuildRepository(), StandardClassTypes.BuildRepository(), null);
            isMatch = expr.EvaluatePredicate(environment, TaskManagementStandardMethods.BuildRepository(), StandardClassTypes.BuildRepository());
        }
        catch (Exception ex)
        {
            Logger.WarnFormat("Failed to evaluate dossier matching condition for dossier id {0}. Dossier will be skipped. Reason: {1}", dossierNodeId, ex.Message);
            isMatch = false;
        }

        Logger.DebugFormat("RelatedItemAction.FindDossierWhere for dossier node id {0} evaluated to {1}", dossierNodeId, isMatch);
        return isMatch;
    }

    /// <summary>
    /// Returns the values keyed by Dossier_* names, together with the list of their expression
    /// types; each value must agree with the type declared for it.
    /// </summary>
    private Dictionary<string, object> GetDossierEnvironment(F2Dossier dossier, out List<Property> recordProperties)
    {

        var dossierTitleType = new Dictionary<string, object>();

        recordProperties = [
            new( Dossier_Id, ExpressionType.IntegerType),
            new( Dossier_MatterNumber, ExpressionType.IntegerType), //Omitting the "relevant" way to decide whether to use string or uint. Should be upwards compatible.
            new( Dossier_Title, ExpressionType.StringType),
            new( Dossier_Type, ExpressionType.StringType),
            new( Dossier_AccessLevel, ExpressionType.StringType),
            new( Dossier_Journalized, ExpressionType.BoolType),
            new( Dossier_Status, ExpressionType.StringType),
            new( Dossier_ResponsiblePartyNo, ExpressionType.IntegerType),
            new( Dossier_ExternalAccess,ExpressionType.StringType),
        ];

        dossierTitleType.Add(Dossier_Id, dossier.NodeId);
        dossierTitleType.Add(Dossier_MatterNumber, dossier.DocumentNumber);
        dossierTitleType.Add(Dossier_Title, dossier.Title);
        dossierTitleType.Add(Dossier_Type, GetDossierType(dossier.DocumentType, dossier.DossierType));
        dossierTitleType.Add(Dossier_AccessLevel, GetDossierAccessLevel(dossier.AccessType));
        dossierTitleType.Add(Dossier_Journalized, dossier.Archived);
        dossierTitleType.Add(Dossier_Status, GetDossierStatus(dossier.Status));
        // Stores null when the dossier has no responsible party; the null-forgiving operator only
        // silences the nullable warning.
        dossierTitleType.Add(Dossier_ResponsiblePartyNo, GetDossierResponsiblePartyNo(dossier.NodeId)!);
        // External access text comes from DossierHelper using the enum type items handler.
        dossierTitleType.Add(Dossier_ExternalAccess, Server.Dossier.DossierHelper.GetDossierExternalAccess(dossier.DocumentAccessType, EnumTypeItemsHandler));

        return dossierTitleType;

    }

    /// <summary>
    /// For dossiers of type BOM, an inbound document becomes BOMSubmission and every other
    /// document type becomes BOMReply. For other dossiers, any document type besides Internal,
    /// Inbound and Outbound maps to "".
    /// </summary>
    private string GetDossierType(F2Dossier.DocumentTypes documentType, DossierTypes dossierType) =>
        dossierType == DossierTypes.BOM ?
            documentType == F2Dossier.DocumentTypes.Inbound ?
                Type_BOMSubmission
                : Type_BOMReply
        : documentType == F2Dossier.DocumentTypes.Internal ? Type_Internal :
            documentType == F2Dossier.DocumentTypes.Inbound ?
                Type_Inbound
                : documentType == F2Dossier.DocumentTypes.Outbound ?
                    Type_Outbound
                    : "";

    /// <summary>
    /// All, Unit and Involved map to their names; any other access type becomes "".
    /// </summary>
    private string GetDossierAccessLevel(F2Dossier.AccessTypes accessType) =>
        accessType == F2Dossier.AccessTypes.All ?
            Access_All :
                accessType == F2Dossier.AccessTypes.Unit ?
                    Access_Unit
                    : accessType == F2Dossier.AccessTypes.Involved ?
                        Access_Involved
                        : "";

    /// <summary>
    /// Only InProgress and Closed are named; every other status becomes "".
    /// </summary>
    private string GetDossierStatus(DossierStatusTypes statusType) =>
        statusType == DossierStatusTypes.InProgress ? Status_InProgress : statusType == DossierStatusTypes.Closed ? Status_Closed : "";

    /// <summary>
    /// Looks up the responsible party for the dossier as seen by the current user and returns its
    /// DocSearchId, or null when none is found.
    /// </summary>
    private int? GetDossierResponsiblePartyNo(long dossierNodeId)
    {
        var esdhParty = EsdhPartyHandler.GetResponsible(dossierNodeId, CurrentUserInfo);
        return esdhParty?.DocSearchId;
    }

    /// <summary>
    /// Returns an empty dictionary when the dossier has no extension data or when converting its
    /// XML throws. The failure is logged as an error, and the search continues.
    /// </summary>
    private Dictionary<string, object> GetDossierExtensionDataEnvironment(F2Dossier dossier)
    {
        Dictionary<string, object> extensionData = [];
        PrivaVia.Product.F2.Common.ExtensionData? myExtensionData = null;
        const string toolMethodName = "DossierExtensionData";
        // The 14 and false arguments are passed through unchanged; the tool method name selects
        // the dossier extension data record.
        myExtensionData = ExtensionDataHandler.Get(14, dossier.NodeId, toolMethodName, false);
        if (myExtensionData is not null)
        {
            try
            {
                extensionData = Extensions.ExtensionDataHandler.ExtensionDataXml2Dict(myExtensionData.Data)!;
            }
            catch(Exception ex)
            {
                Logger.ErrorFormat("Failed to read extension data for dossier matching condition for dossier id {0}. Reason: {1}", dossier.NodeId, ex.Message);
            }
        }
        return extensionData;
    }

    /// <summary>
    /// Loads the task guide and its info fields, verifies read access to the case, and collects all
    /// variable values with their declarations.
    /// </summary>
    private VarCalculationEnvironment GetFieldEnvironment(TaskGuideInstance taskGuideInstance)
    {
        TaskGuide myTaskGuide = TaskGuideHandler.Get(taskGuideInstance.TaskGuideId, false);
        var dossier = new Case.CaseService().VerifyAccessToCase(taskGuideInstance.CaseNodeId, CaseService.AccessTypeEnum.Read, false, true);
        var infoFields = TaskGuideFieldsService.GetInfoFieldsFromId(myTaskGuide.InfoFieldsXml_Id);
        var fieldEnvironment = TaskManagementService.GetAllVarValuesWithEnvironment(dossier, taskGuideInstance.Id, myTaskGuide, null, null, false, false, false, true, false, infoFields, false);

        // Add all variables used in conditions
        var allFieldsType = new RecordType("FieldType", fieldEnvironment.IdentifierDeclarations.Properties, fieldEnvironment.IdentifierDeclarations.Variables);
        fieldEnvironment.IdentifierDeclarations.DeclareProperty(new Property(Scope_Field, allFieldsType));

        return fieldEnvironment;
    }

    /// <summary>
    /// Builds the dossier's merge data, including case and document data, and reuses the preloaded
    /// info fields when given. Non-string keys are skipped. Null values are typed as string. Values
    /// whose runtime type name cannot be parsed are dropped from both the type and the dictionary.
    /// The MergeData record is declared on the per-dossier scope passed in.
    /// </summary>
    private Dictionary<string, object> GetMergeDataEnvironment(F2Dossier dossier, IIdentifierDeclarations decl, InfoFieldsDefinition? infoFields = null)
    {
        var mergeData = new DossierMergeDataExtractor().ExtractMergeData(dossier, includeCaseMergeData: true,
          includeDocumentsMergeData: true, preloadedInfoFields: infoFields);
        var mergeDataDictionary = new Dictionary<string, object>();

        var mergeDataProperties = new List<Property>();

        foreach (object key in mergeData.Keys)
        {
            if (key is not string mergeDataKey)
                continue;
            ExpressionType exprType;
            if (mergeData[mergeDataKey] is null)
                exprType = ExpressionType.StringType;
            else if (!decl.TryParseTypeName(mergeData[mergeDataKey].GetType().Name, out exprType))
                continue;
            mergeDataProperties.Add(new(mergeDataKey, exprType));
            mergeDataDictionary.Add(mergeDataKey, mergeData[mergeDataKey]);
        }
        var mergeDataType = new RecordType("MergeDataType", mergeDataProperties);
        decl.DeclareProperty(new Property(Scope_MergeData, mergeDataType));
        return mergeDataDictionary;
    }

    /// <summary>
    /// Returns, per root scope, the identifiers a condition may use. Field is limited to the given
    /// field names. MergeData maps to null rather than a set, since its keys come from each
    /// dossier's merge data only at evaluation time. Dossier lists the members
    /// GetDossierEnvironment provides, plus ExtensionData.
    /// </summary>
    public static Dictionary<string, HashSet<string>> GetPossibleIdentifiersForValidation(HashSet<string> fields)
    {
        // Dictionary should not be private, used by Validate in TaskGuide
        var dictionary = new Dictionary<string, HashSet<string>>();
        dictionary.Add(Scope_Field, fields);
        dictionary.Add(Scope_MergeData, null!);
        dictionary.Add(Scope_Dossier, [
            // Exception list, edit as new values show themselves
            // Base Dossier
            Dossier_Id,
            Dossier_MatterNumber,
            Dossier_Title,
            Dossier_Type,
            Dossier_AccessLevel,
            Dossier_Journalized,
            Dossier_Status,
            Dossier_ResponsiblePartyNo,
            Dossier_ExternalAccess,
            //Extensions
            DossierScope_ExtensionData
            ]);
        return dictionary;
    }
}
