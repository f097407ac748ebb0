/*
 * Builds and holds variable instances for a root scope and for each record of list data, and
 * exposes each scope as a read-only dictionary keyed by variable name. CreateVarScopeInstances
 * puts variables without a record type into one root scope under the key "". Then, for each
 * declared list property whose data is in the global environment, it makes one scope per record.
 * Each such scope gets the variables tied to that list's record type, and identifier declarations
 * that add a "Parent" property of the list type.
 */
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.Variants
{
  /// <summary>
  /// This class holds varinstances and links to child varinstances 
  /// belonging to optional child VarScopeInstances.
  /// </summary>
  public class VarScopeInstance : IVarScopeInstance, IReadOnlyDictionary<string, VarInstance>
  {
    private static ILog Logger = LogManager.GetLogger(typeof(VarScopeInstance));

    /// <summary>
    /// Filled once by CreateVars during construction and keyed by VarDTO.Name; every dictionary
    /// member below reads from it.
    /// </summary>
    protected Dictionary<string, VarInstance> VarInstances { get; set; }
    /// <summary>
    /// Holds the list name the scope belongs to; it is null for the root scope.
    /// </summary>
    private string ParentName { get; set; }

    /// <summary>
    /// Calls the virtual CreateVars, so an override runs before a derived constructor's body and
    /// must not rely on fields that body sets.
    /// </summary>
    public VarScopeInstance(IEnumerable<VarDTO> varDTOs, IIdentifierDeclarations identifierDeclarations, string parentListName, VarInstance.VarExpressionParser exprParser)
    {
      ParentName = parentListName;
      VarInstances = CreateVars(varDTOs, exprParser, identifierDeclarations);
    }

    /// <summary>
    /// Enumerates varDTOs once. A duplicate name makes Dictionary.Add throw ArgumentException, and
    /// a null name throws ArgumentNullException, so names must be unique and non-null.
    /// </summary>
    protected virtual Dictionary<string, VarInstance> CreateVars(IEnumerable<VarDTO> varDTOs, VarInstance.VarExpressionParser exprParser, IIdentifierDeclarations identifierDeclarations)
    {
      var dict = new Dictionary<string, VarInstance>();
      foreach (var varDTO in varDTOs)
      {
        dict.Add(varDTO.Name, new VarInstance(varDTO, exprParser, identifierDeclarations));
      }
      return dict;
    }

    #region IReadOnlyDictionary
    public IEnumerable<string> Keys => VarInstances.Keys;
    public IEnumerable<VarInstance> Values => VarInstances.Values;
    public int Count => VarInstances.Count;
    /// <summary>
    /// Throws KeyNotFoundException for an unknown name; GetVarInstance returns null instead.
    /// </summary>
    public VarInstance this[string key] => VarInstances[key];
    
    public bool ContainsKey(string key) => VarInstances.ContainsKey(key);
    
    public bool TryGetValue(string key, out VarInstance value) => VarInstances.TryGetValue(key, out value);

    public IEnumerator<KeyValuePair<string, VarInstance>> GetEnumerator() => VarInstances.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    #endregion
    

    public VarInstance GetVarInstance(string name)
    {
      if (TryGetValue(name, out var value))
        return value;

      return null;
    }

    /// <summary>
    /// The filter accepts an entry only when its Var is flagged IsVariant and its Value is a boxed
    /// bool equal to true. A null or non-bool Value, such as the string "true", fails the is-check
    /// instead of throwing.
    /// </summary>
    public IEnumerable<string> GetTrueVariantStrings()
    {
      return VarInstances
        .SelectWhere(vi => vi.Key,
                     vi => vi.Value.Var.IsVariant && vi.Value.Value is bool && (bool)vi.Value.Value);
    }

    #region Static Part
    /// <summary>
    /// Looks the list property up by name and casts its type to ListType, which throws
    /// InvalidCastException if the property is not a list; it then delegates to the public
    /// overload.
    /// </summary>
    private static IIdentifierDeclarations PromoteRecordToIdentifierDeclarations(IIdentifierDeclarations parentIdentifiers, string parentListName)
    {
      Property listProperty = parentIdentifiers.GetProperty(parentListName);
      ListType listType = (ListType)listProperty.Type;
      return PromoteRecordToIdentifierDeclarations(parentIdentifiers, listType);
    }
    /// <summary>
    /// Makes a fresh scope from the parent declarations, leaving the parent itself unchanged, and
    /// calls PromoteList with a property named "Parent" of the list's type.
    /// </summary>
    public static IIdentifierDeclarations PromoteRecordToIdentifierDeclarations(IIdentifierDeclarations parentIdentifiers, ListType parentListType)
    {
      var newIdentifierDeclarations = parentIdentifiers.CreateNewScope();
      newIdentifierDeclarations.PromoteList(new Property("Parent", parentListType));
      return newIdentifierDeclarations;
    }

    /// <summary>
    /// Returns a map from list name to scopes; the key "" always holds exactly one root scope. The
    /// varDTOs sequence is enumerated again for each list handled, so it must be re-enumerable.
    /// </summary>
    public static Dictionary<string, List<IVarScopeInstance>> CreateVarScopeInstances(IEnumerable<VarDTO> varDTOs, IIdentifierDeclarations identifierDeclarations,
                                                                                      VarInstance.VarExpressionParser exprParser, IReadOnlyDictionary<string,object> globalEnv)
    {
      var varScopeDict = new Dictionary<string, List<IVarScopeInstance>>();

      var varScope = new VarScopeInstance(varDTOs.Where(varDTO => varDTO.RecordType == null), identifierDeclarations, null, exprParser);
      varScopeDict[""] = new List<IVarScopeInstance> { varScope };

      foreach (var list in identifierDeclarations.Properties.Where(p => p.Type is ListType && globalEnv.ContainsKey(p.Name)))
      {
        ListType listType = list.Type as ListType;
        // The as-cast skips, without error, any list data that is not a List<Dictionary<string,
        // object>>, as it does item types that are not RecordType.
        var dataList = globalEnv[list.Name] as List<Dictionary<string, object>>;
        if (dataList == null)
          continue;
        var recordType = listType.ItemType as RecordType;
        if (recordType == null)
          continue;

        // Materialized once, so every record scope of this list draws on the same filtered
        // variables, while each scope still builds its own VarInstance objects.
        var varDTOsForList = varDTOs.Where(varDTO => varDTO.RecordType == recordType.Name).ToList();

        // The record data is not passed to a scope; records only set how many scopes are made. For
        // example, three records give three scopes, and new identifier declarations are built for
        // each one.
        var recordScopes = dataList.Select(record => new VarScopeInstance(varDTOsForList,
                                                                          PromoteRecordToIdentifierDeclarations(identifierDeclarations, list.Name),
                                                                          list.Name, exprParser)).ToList<IVarScopeInstance>();

        // A list present in the environment but with zero records still gets an entry, an empty
        // list of scopes.
        varScopeDict[list.Name] = recordScopes;

      }
      return varScopeDict;
    }

    #endregion
  }
}
