/*
 * Maps each supported task kind to its definition, entity and DTO types, builds task entities by
 * reflection, and carries the inputs used to calculate variables. TaskTypeMetaManager holds one
 * fixed TaskTypeMeta per kind. It looks them up by name or by any of the three types through
 * dictionaries that are built on first use. TaskTypeMeta resolves the entity constructor once and
 * invokes it in CreateInstance. VarCalculationEnvironment stores the values handed to it and can
 * narrow the global calculation environment to a single list record.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using PrivaVia.Collections.Dictionary;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.OutputManager;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.Product.F2.Common.Users;
using PrivaVia.Product.F2.Common.Variants;
using PrivaVia.Database;
using log4net;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Documents;
using PrivaVia.Cabinet.Server.Server.NgDP;
using PrivaVia.Cabinet.Server.Server.OutputManager;
using PrivaVia.Cabinet.Server.Server.TaskManagement.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.Cabinet.Server.Server.Variants;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.Utility;
using System.ServiceModel;
using Enumerable = System.Linq.Enumerable;
using PrivaVia.Database.Generic;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
using LinkDefinition = PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions.LinkDefinition;
using AssignedDossierDTO = PrivaVia.Product.F2.Common.TaskManagement.AssignedDossierDTO;
using TaskDTO = PrivaVia.Product.F2.Common.TaskManagement.TaskDTO;
using PrivaVia.ErrorHandling;
using VarDTO = PrivaVia.Product.F2.Common.TaskManagement.VarDTO;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement;

public partial class TaskManagementService
{
}

/// <summary>
/// Describes one task kind by its name and three related types, and resolves the entity constructor
/// up front.
/// </summary>
public class TaskTypeMeta
{
    public string Name { get; protected set; }
    public Type DefinitionType { get; protected set; }
    public Type EntityType { get; protected set; }
    public Type DTOType { get; protected set; }

    public System.Reflection.ConstructorInfo EntityConstructor { get; protected set; }


    public TaskTypeMeta(string name, Type definitionType, Type entityType, Type dtoType)
    {
        Name = name;
        DefinitionType = definitionType;
        EntityType = entityType;
        DTOType = dtoType;

        // Looks for a public instance constructor that takes exactly one TaskConstructorArgs, so
        // an entity type without one fails here rather than later in CreateInstance. The instances
        // are built in a static field initializer, so that failure surfaces when
        // TaskTypeMetaManager is first used.
        EntityConstructor = EntityType.GetConstructor(new Type[] { typeof(TaskConstructorArgs) });
        if (EntityConstructor == null)
            throw new InvalidOperationException($"Could not find task constructor for task type {entityType}.");
    }

    private static ILog Logger = LogManager.GetLogger(typeof(TaskTypeMeta));

    public Task CreateInstance(TaskConstructorArgs args)
    {
        try
        {
            // Reflection wraps any exception thrown inside the entity constructor in a
            // TargetInvocationException, which the first catch unwraps.
            return (Task)EntityConstructor.Invoke(new object[] { args });
        }
        catch (System.Reflection.TargetInvocationException ex)
        {
            if (ex.InnerException != null)
            {
                Logger.Error(
                    $"Failed to create instance of type {EntityType}. Got inner exception '{ex.InnerException.Message}'.",
                    ex);
                // Rethrows the constructor's own exception so callers see the real failure type
                // instead of the reflection wrapper.
                throw ex.InnerException;
            }
            else
            {
                Logger.ErrorFormat("Failed to create instance of type {0}. Got '{1}'.", EntityType, ex.Message);
                throw;
            }
        }
        catch (Exception ex)
        {
            // Other failures, such as errors raised by Invoke itself, are logged and rethrown
            // unchanged.
            if (ex.InnerException != null)
                Logger.ErrorFormat(
                    "Failed to create instance of type {0}. Got inner exception '{1}'.", EntityType, ex.Message);
            Logger.ErrorFormat("Failed to create instance of type {0}. Got '{1}'.", EntityType, ex.Message);
            throw;
        }
    }
}

public static class TaskTypeMetaManager
{
    /// <summary>
    /// Gives the Group kind a definition type of its own. DefinitionTypeMap keys on DefinitionType,
    /// and ToDictionary would throw on a second TaskDefinition key.
    /// </summary>
    private class DummyGroupTaskDefinition : TaskDefinition { }

    /// <summary>
    /// Every name, definition type, entity type and DTO type in this table is distinct, which each
    /// lookup map requires. Adding a kind with a repeated value makes ToDictionary throw an
    /// ArgumentException the first time that map is used.
    /// </summary>
    private static TaskTypeMeta[] TaskTypes = new TaskTypeMeta[]
    {
        new TaskTypeMeta("Task", typeof(TaskDefinition), typeof(Task), typeof(TaskDTO)),
        new TaskTypeMeta("Group", typeof(DummyGroupTaskDefinition), typeof(GroupTask), typeof(GroupTaskDTO)),
        new TaskTypeMeta("CaseParty", typeof(CasePartyTaskDefinition), typeof(CasePartyTask),
            typeof(CasePartyTaskDTO)),
        new TaskTypeMeta("CaseInfo", typeof(CaseInfoTaskDefinition), typeof(CaseInfoTask), typeof(CaseInfoTaskDTO)),
        new TaskTypeMeta("Matter", typeof(MatterTaskDefinition), typeof(MatterTask), typeof(MatterTaskDTO)),
        new TaskTypeMeta("WebPush", typeof(WebPushTaskDefinition), typeof(WebPushTask), typeof(WebPushTaskDTO)),
        new TaskTypeMeta("SelfService", typeof(SelfServiceTaskDefinition), typeof(SelfServiceTask),
            typeof(SelfServiceTaskDTO)),
        new TaskTypeMeta("Action", typeof(ActionTaskDefinition), typeof(ActionTask), typeof(ActionTaskDTO))
    };

    private static Dictionary<string, TaskTypeMeta> _nameMap = null;
    private static Dictionary<Type, TaskTypeMeta> _definitionTypeMap = null;
    private static Dictionary<Type, TaskTypeMeta> _entityTypeMap = null;
    private static Dictionary<Type, TaskTypeMeta> _dtoTypeMap = null;
    /// <summary>
    /// Each map is built from TaskTypes on first access and then cached in its backing field.
    /// </summary>
    private static Dictionary<string, TaskTypeMeta> NameMap => (_nameMap ??= TaskTypes.ToDictionary(t => t.Name));

    private static Dictionary<Type, TaskTypeMeta> DefinitionTypeMap =>
        (_definitionTypeMap ??= TaskTypes.ToDictionary(t => t.DefinitionType));

    private static Dictionary<Type, TaskTypeMeta> EntityTypeMap =>
        (_entityTypeMap ??= TaskTypes.ToDictionary(t => t.EntityType));

    private static Dictionary<Type, TaskTypeMeta> DTOTypeMap =>
        (_dtoTypeMap ??= TaskTypes.ToDictionary(t => t.DTOType));

    public static IEnumerable<Type> AllEntityTypes => TaskTypes.Select(t => t.EntityType);

    public static bool IsKnownName(string name) => NameMap.ContainsKey(name);

    /// <summary>
    /// The Get methods index the maps directly and throw KeyNotFoundException for an unknown key,
    /// so call the matching IsKnown check first when the input may be unrecognised. Type lookups
    /// match exact types, so a subclass of a listed type is not found.
    /// </summary>
    public static TaskTypeMeta GetTypeByName(string name) => NameMap[name];

    public static bool IsKnownDefinitionType(Type t) => DefinitionTypeMap.ContainsKey(t);

    public static bool IsKnownDTOType(Type t) => DTOTypeMap.ContainsKey(t);

    public static TaskTypeMeta GetTypeByDefinition(Type t) => DefinitionTypeMap[t];

    public static bool IsKnownEntityType(Type t) => EntityTypeMap.ContainsKey(t);

    public static TaskTypeMeta GetTypeByEntity(Type t) => EntityTypeMap[t];
}

/// <summary>
/// Bundles the data used when calculating variables. The constructor stores each argument as given,
/// without copying or checking it.
/// </summary>
public class VarCalculationEnvironment
{
    protected static readonly PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(VarCalculationEnvironment));

    public Dictionary<string, List<IVarScopeInstance>> VarValues { get; }
    public bool AllowVarIdentifiersInVars { get; }
    public FieldsDataDTO FieldsDataDTO { get; }
    public InfoFieldsDefinition InfoFields { get; }
    public IIdentifierDeclarations IdentifierDeclarations { get; }
    public IReadOnlyList<VarDTO> VarDTOs { get; }
    public Dictionary<string, object> GlobalCalculationEnvironment { get; }
    public IReadOnlyDictionary<string, object> ExtendedIdentifierData { get; }

    public VarCalculationEnvironment(
        Dictionary<string, List<IVarScopeInstance>> varValues, 
        bool allowVarIdentifiersInVars, 
        FieldsDataDTO fieldsDataDTO, 
        InfoFieldsDefinition infoFields,
        IIdentifierDeclarations identifierDeclarations,
        IReadOnlyList<VarDTO> varDTOs,
        Dictionary<string, object> globalCalculationEnvironment,
        IReadOnlyDictionary<string, object> extendedIdentifierData)
    {
        VarValues = varValues;
        AllowVarIdentifiersInVars = allowVarIdentifiersInVars;
        FieldsDataDTO = fieldsDataDTO;
        InfoFields = infoFields;
        IdentifierDeclarations = identifierDeclarations;
        VarDTOs = varDTOs;
        GlobalCalculationEnvironment = globalCalculationEnvironment;
        ExtendedIdentifierData = extendedIdentifierData;
    }

    /// <summary>
    /// A null specifier yields a null list name and position -1, which returns the global
    /// environment unchanged.
    /// </summary>
    public IReadOnlyDictionary<string, object> GetPromotedCalculationEnvironment(RecordScopeSpecifier? recordScopeSpecifier, bool throwOnError = false) =>
        GetPromotedCalculationEnvironment(recordScopeSpecifier?.ListName, recordScopeSpecifier?.Index ?? -1, throwOnError);

    public IReadOnlyDictionary<string, object> GetPromotedCalculationEnvironment(string? listName, int recordPosition, bool throwOnError = false)
    {
        IReadOnlyDictionary<string, object> item = null;
        // The record is used only when the list name exists in the global environment, its value
        // is an IList, the position lies within 0..Count-1, and the element there is a
        // string-keyed read-only dictionary. For example, list "Items" with 2 entries and position
        // 2 fails the Count check.
        var isListItem = listName is not null &&
                         GlobalCalculationEnvironment.TryGetValue(listName, out var maybeList) &&
                         maybeList is IList list &&
                         list.Count > recordPosition &&
                         recordPosition >= 0 &&
                         (item = list[recordPosition] as IReadOnlyDictionary<string, object>) is not null;
        
        if (isListItem)
        {
            // Hands the record to AddScope together with the global environment and returns that
            // result instead of the global dictionary.
            return GlobalCalculationEnvironment.AddScope(item!);
        }
        else if (listName is not null && throwOnError)
        {
            // A named list that cannot supply the record is an error only when throwOnError is
            // set. Otherwise the method falls back to the global environment below.
            var message = $"Unexpected record scope. ListName='{listName}', list index={recordPosition}";
            Logger.Error(message);
            throw new ArgumentException(message);
        }
        else
        {
            return GlobalCalculationEnvironment;
        }
    }
}
