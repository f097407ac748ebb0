/*
 * Builds the identifier declarations for the rule-expression language from enumeration, set,
 * record, list and field definitions plus variable DTOs, then turns raw case data into an
 * evaluation environment and computes variable values against it. The usual sequence is
 * CreateIdentifierDeclarations, then GetGlobalCalculationEnvironment, which coerces field and
 * group data into a dictionary keyed by property name and rebuilds list fields as fresh record
 * dictionaries, then CalculateVarValues, which evaluates each VarInstance either against that
 * global dictionary or against each list record combined with it. Coercion and evaluation failures
 * are appended to a caller-supplied errors list and replaced by null or default values instead of
 * being thrown. VarInstance parses its expression once at construction and falls back to false or
 * a type default when parsing fails.
 */
using PrivaVia.Collections.Dictionary;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using static PrivaVia.Product.F2.Common.TaskManagement.FieldsDataDTO;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.Product.F2.Common.TaskManagement.UIRulesExtensions;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.Variants
{
  public static class VarCalculation
  {
    /// <summary>
    /// Key under which every record dictionary keeps its Guid identity, alongside the record's
    /// ordinary field values.
    /// </summary>
    public const string BuiltinRecordIdKey = "#RecordId";

    /// <summary>
    /// Casts directly, so a dictionary without the key throws KeyNotFoundException and a non-Guid
    /// value throws InvalidCastException.
    /// </summary>
    public static Guid GetRecordId(IReadOnlyDictionary<string, object> recordData) => (Guid)recordData[BuiltinRecordIdKey];
    public static void SetRecordId(Dictionary<string, object> recordData, Guid id) { recordData[BuiltinRecordIdKey] = id; }

    public struct ScopedVar
    {
      public ScopedIdReference ScopedId { get; set; }
      public Expr<PosInfo> Expr { get; set; }
    }

    /// <summary>
    /// Declaration order matters: enumerations come before sets and records before lists because
    /// sets and lists look their element type up by name. All record types exist before any member
    /// type is parsed, so a record member may name any record or list type. When includeLayout is
    /// false, layout-only fields are left out.
    /// </summary>
    public static IIdentifierDeclarations CreateIdentifierDeclarations(IFieldDefinitions fieldsDataDTO, IEnumerable<VarDTO> varDTOs, IEnumerable<string> groupIds, bool includeLayout, IReferenceTypeRepository referenceTypes, bool allowVarIdentifiersInVars, bool includePredefinedIdentifiers = true)
    {
      IIdentifierDeclarations identifierDeclarations = new IdentifierDeclarations(referenceTypes, null);
      // Forms and F2Case become properties only when the repository knows those reference types.
      if (referenceTypes.TryGetReferenceType("Forms", out var formsRefType)) identifierDeclarations.DeclareProperty(new Property("Forms", formsRefType, false));
      if (referenceTypes.TryGetReferenceType("F2Case", out var caseRefType)) identifierDeclarations.DeclareProperty(new Property("F2Case", caseRefType, false));

      foreach (var e in fieldsDataDTO.Enumerations) identifierDeclarations.DeclareEnumerationType(new EnumerationType(e.Name, e.Items.Select(i => new PrivaVia.F2.UIRules.Utility.Types.EnumerationItem(i.Title, i.Value))));
      foreach (var s in fieldsDataDTO.Sets) identifierDeclarations.DeclareSetType(new SetType(s.Name, identifierDeclarations.GetEnumerationType(s.EnumType)));
      foreach (var r in fieldsDataDTO.Records) identifierDeclarations.DeclareRecordType(new PrivaVia.F2.UIRules.Utility.Types.RecordType(r.Name));
      foreach (var l in fieldsDataDTO.Lists) identifierDeclarations.DeclareListType(new PrivaVia.F2.UIRules.Utility.Types.ListType(l.Name, identifierDeclarations.GetRecordType(l.Type)));

      // Second pass over records fills in members and record-scoped variables now that every type
      // name can be resolved.
      foreach (var r in fieldsDataDTO.Records)
      {
        var recordType = identifierDeclarations.GetRecordType(r.Name);
        var properties = new List<Property>();
        foreach (var fd in r.Members)
        {
          var property = new Property(fd.Name, identifierDeclarations.ParseTypeName(fd.Type, $"property '{fd.Name}' in record '{r.Name}'"), false);
          properties.Add(property);
        }
        recordType.DeclareProperties(properties);

        if (varDTOs != null)
        {
          // Variants are always typed bool whatever their Type string says; other variables use
          // their parsed declared type.
          var variables = varDTOs.Where(v => v.RecordType == r.Name).Select(v => new Variable(v.Name, v.IsVariant ? ExpressionType.BoolType : identifierDeclarations.ParseTypeName(v.Type, $"variable '{v.Name}'"), v.IsAnonymous)).ToList();
          recordType.DeclareVariables(variables);
        }
      }

      // The condition reduces to includeLayout || !fd.LayoutOnly, so with includeLayout true every
      // field is declared.
      if (fieldsDataDTO.FieldDeclarations != null) foreach (var fd in fieldsDataDTO.FieldDeclarations) if (includeLayout || !includeLayout && !fd.LayoutOnly) identifierDeclarations.DeclareProperty(fd.Name, fd.Type, true);
      // Each group id becomes a bool property.
      groupIds?.DoForEach(g => identifierDeclarations.DeclareProperty(g, "bool", false));
      // Only variables without a record type become global identifiers, and only when vars may
      // refer to other vars.
      if (allowVarIdentifiersInVars && varDTOs != null) varDTOs.Where(v => v.RecordType is null).DoForEach(v => identifierDeclarations.DeclareVariable(v.Name, v.IsVariant ? "bool" : v.Type, v.IsAnonymous, false));

      if (includePredefinedIdentifiers) PredefinedEnvironmentFactory.DeclareIdentifiers(identifierDeclarations);

      return identifierDeclarations;
    }

    /// <summary>
    /// Produces one environment entry per declared property. Reference properties with known
    /// members get those members, scalar properties take group data, then field data, then a
    /// coerced null, and list properties are rebuilt record by record. Predefined case fields are
    /// added last, so they overwrite any same-named entry.
    /// </summary>
    public static Dictionary<string, object> GetGlobalCalculationEnvironment(F2Case f2Case, IIdentifierDeclarations identifiers, Dictionary<string, object> fieldsData, Dictionary<string, object> groupsData, TaskManagementReferenceTypes referenceTypes, List<string> errors)
    {
      var env = new Dictionary<string, object>();
      foreach (var property in identifiers.Properties)
      {
        try
        {
          var name = property.Name;
          if (property.Type.BaseType == ExpressionType.TypeId.Reference && referenceTypes.TryGetReferenceMembers(name, out var members))
          {
            env[name] = members;
            continue;
          }
          if (property.Type.BaseType != ExpressionType.TypeId.List)
          {
            try
            {
              // Group data takes precedence over field data with the same name and is stored
              // without coercion.
              if (groupsData.ContainsKey(name)) env[name] = groupsData[name];
              else if (fieldsData.ContainsKey(name)) env[name] = ValueConverter.Coerce(name, fieldsData[name], property.Type, false, true);
              else env[name] = ValueConverter.Coerce(name, null, property.Type, true, false);
            }
            catch (EvaluationException ex)
            {
              errors.Add(ex.Message);
              // A failed coercion still leaves the name in the environment, holding null.
              env[name] = null;
            }
            continue;
          }
          // A list property with no entry in fieldsData gets no environment entry at all.
          if (fieldsData.ContainsKey(name))
          {
            // A list field is expected to hold a List of dictionaries; anything else is logged and
            // the property is set to null.
            var dictionaryList = fieldsData[name] as List<Dictionary<string, object>>;
            if (dictionaryList == null)
            {
              errors.Add($"List field '{name}' does not hold a list of records.");
              env[name] = null;
              continue;
            }
            // Assumes a declared list's item type is always a record type.
            var listType = (ListType)property.Type;
            var recordType = (PrivaVia.F2.UIRules.Utility.Types.RecordType)listType.ItemType;
            var newList = new List<Dictionary<string, object>>();
            foreach (var dictionary in dictionaryList)
            {
              var newDictionary = new Dictionary<string, object>();
              // Only the record type's declared properties are copied; other keys in the source
              // dictionary are dropped, and a property whose coercion fails is omitted from that
              // record only.
              foreach (var p in recordType.Properties)
              {
                try
                {
                  var fieldName = p.Name;
                  var fieldType = identifiers.GetRecordFieldType(fieldName, recordType.Name);
                  if (dictionary.ContainsKey(fieldName)) newDictionary.Add(fieldName, ValueConverter.Coerce(fieldName, dictionary[fieldName], fieldType, false, true));
                  else newDictionary.Add(fieldName, ValueConverter.Coerce(fieldName, null, fieldType, true, false));
                }
                catch (EvaluationException ex)
                {
                  errors.Add(ex.Message);
                }
              }
              // Counter is carried over from the source record when it is not a declared property.
              if (!newDictionary.ContainsKey("Counter") && dictionary.ContainsKey("Counter"))
                newDictionary.Add("Counter", dictionary["Counter"]);

              // Each incoming record must carry its Guid under BuiltinRecordIdKey; a missing id
              // throws an exception that is not an EvaluationException and so is not caught here.
              SetRecordId(newDictionary, GetRecordId(dictionary));

              newList.Add(newDictionary);
            }
            env[name] = newList;

            // Parent is set only after the list is complete, so every record points at the
            // finished list, making the structure self-referencing.
            foreach (var newDictionary in newList) { newDictionary["Parent"] = newList; }
          }
        }
        catch (EvaluationException ex)
        {
          errors.Add(ex.Message);
        }
      }
      PredefinedEnvironmentFactory.AddPredefinedFields(f2Case, (id, value) => env[id] = value);
      return env;
    }

    /// <summary>
    /// Evaluates every variable in the order of the set returned by the ordering, so dependencies
    /// are handled by that order.
    /// </summary>
    public static void CalculateAllVarValues(Dictionary<string, List<IVarScopeInstance>> varInstances, VarOrdering varOrdering, Dictionary<string, object> globalEnv, IReferenceTypeRepository referenceTypes, bool allowVarIdentifiersInVars, bool includeAnonymousVariables, List<string> errors)
    {
      var allVars = varOrdering.GetAllVars();
      CalculateVarValues(varInstances, allVars, globalEnv, referenceTypes, allowVarIdentifiersInVars, includeAnonymousVariables, errors);
    }

    /// <summary>
    /// varInstances is keyed by scope: "" holds top-level instances and a list field name holds one
    /// instance per record of that list.
    /// </summary>
    public static void CalculateVarValues(Dictionary<string, List<IVarScopeInstance>> varInstances, SortedSet<ScopedVarDTO> scopedVarDTOs, Dictionary<string, object> globalEnv, IReferenceTypeRepository referenceTypes, bool allowVarIdentifiersInVars, bool includeAnonymousVariables, List<string> errors)
    {
      if (scopedVarDTOs == null || scopedVarDTOs.Count == 0) return;

      foreach (var d in scopedVarDTOs)
      {
        if (d.Scope == null)
        {
          // Skips when there is no top-level instance list, or when the variable is anonymous and
          // anonymous variables are excluded.
          if (!varInstances.ContainsKey("") || !includeAnonymousVariables && d.Var.IsAnonymous) continue;
          // Top-level variables only ever use the first instance in the "" entry.
          var varInstance = varInstances[""].FirstOrDefault();
          if (varInstance == null) continue;
          var v = varInstance.GetVarInstance(d.Var.Name);
          v.CalculateValue(globalEnv, errors, referenceTypes);
          // Writing the value back lets later variables in the set reference this one by name,
          // which is why evaluation order matters.
          if (allowVarIdentifiersInVars) globalEnv[d.Var.Name] = v.Value;
        }
        else
        {
          var listName = d.Scope;
          // A scope whose list is absent or not a list of record dictionaries, such as one left
          // null after a failed coercion, is skipped.
          if (!globalEnv.ContainsKey(listName)) continue;
          if (!(globalEnv[listName] is IReadOnlyList<Dictionary<string, object>> list)) continue;
          var varScopeInstances = varInstances[listName];
          // Instances are paired with records by position; e.g. three instances and two records
          // evaluate only indices 0 and 1.
          for (var i = 0; i < varScopeInstances.Count; i++)
          {
            var scopeInstance = varScopeInstances[i];
            var v = scopeInstance.GetVarInstance(d.Var.Name);
            if (list.Count <= i) break;
            var recordValues = list[i];
            // Builds a new flat dictionary per record from the record's values and the global
            // environment.
            var fullEnv = new BinaryStackDictionary<string, object>(recordValues, globalEnv).ToDictionary(x => x.Key, x => x.Value);
            v.CalculateValue(fullEnv, errors, referenceTypes);
            // The record dictionary is the same object held in globalEnv's list, so later
            // variables in this scope can read the value.
            if (allowVarIdentifiersInVars) recordValues[d.Var.Name] = v.Value;
          }
        }
      }
    }
  }

  /// <summary>
  /// Holds one variable's DTO, its parsed expression and the value from the last CalculateValue
  /// call.
  /// </summary>
  public class VarInstance
  {
    public VarDTO Var { get; protected set; }
    public Expr Expression { get; protected set; }
    public virtual object Value { get; set; }

    public delegate Expr VarExpressionParser(ParserContext expr);
    public class ParserContext
    {
      public string Expression { get; private set; }
      public IIdentifierDeclarations Identifiers { get; private set; }
      public IReadOnlyList<ExpressionType> TopLevelLambdaParameters { get; private set; }
      public ParserContext(string expression, IIdentifierDeclarations identifiers, IReadOnlyList<ExpressionType> topLevelLambdaParameters)
      {
        Expression = expression;
        Identifiers = identifiers;
        TopLevelLambdaParameters = topLevelLambdaParameters;
      }
      /// <summary>
      /// A variable declared with a lambda type has its top-level lambda parameters bound to the declared parameter types.
      /// </summary>
      public ParserContext(string expression, IIdentifierDeclarations identifiers, ExpressionType expectedType) : this(expression, identifiers, (expectedType as LambdaType)?.ParameterTypes) { }
      /// <summary>
      /// Parses the expected type name first, then derives any lambda parameter types from it.
      /// </summary>
      public ParserContext(string expression, IIdentifierDeclarations identifiers, string expectedType, string context) : this(expression, identifiers, identifiers.ParseTypeName(expectedType, context)) { }
    }

    /// <summary>
    /// Parsing happens here, once, so a bad expression is handled at construction rather than at
    /// each evaluation.
    /// </summary>
    public VarInstance(VarDTO v, VarExpressionParser parser, IIdentifierDeclarations identifierDeclarations) : this(v, CreateExpression(v, parser, identifierDeclarations)) { }

    public VarInstance(VarDTO v, Expr e)
    {
      Var = v;
      Expression = e;
    }

    /// <summary>
    /// Parses the value against the declared type. Regular variables whose parsed base type differs
    /// from the declared one get a conversion wrapped around them; anonymous variables and variants
    /// keep their parsed type. On any exception, variants become the expression false and other
    /// variables a default expression for their declared base type, though a type name that cannot
    /// be parsed still throws from the fallback.
    /// </summary>
    public static Expr CreateExpression(VarDTO v, VarExpressionParser parser, IIdentifierDeclarations identifierDeclarations)
    {
      try
      {
        var expectedType = identifierDeclarations.ParseTypeName(v.Type, $"variable '{v.Name}'");
        var e = parser(new ParserContext(v.Value, identifierDeclarations, expectedType));
        if (!(v.IsAnonymous || v.IsVariant))
        {
          // Only base types are compared, so expressions whose full types differ but share a base
          // type are not converted.
          if (!(expectedType.BaseType == e.Info.Type.BaseType))
          {
            e = identifierDeclarations.TypeConverterDefinition.ConvertExpressionToMatchExpectedType(expectedType, e, "");
          }
        }
        return e;
      }
      catch (Exception ex)
      {
        // With no DTO there is nothing to fall back on, so the original exception is rethrown.
        if (v == null) throw;
        if (v.IsVariant)
        {
          Logger.ErrorFormat("Could not parse variant Name='{0}' Condition='{1}'. Got error '{2}'. Trying to continue with Condition='false'...", v.Name, v.Value ?? "<null>", ex.Message);
          return parser(new ParserContext("false", identifierDeclarations, ExpressionType.BoolType));
        }
        else
        {
          Logger.ErrorFormat("Could not parse variable Name='{0}' Value='{1}'. Got error '{2}'. Trying to continue with a default value for the expression type...", v.Name, v.Value ?? "<null>", ex.Message);
          return DefaultValues.GetExpr(identifierDeclarations.ParseTypeName(v.Type, $"variable '{v.Name}'").BaseType);
        };
      }
    }


    /// <summary>
    /// Evaluates with freshly built method and class repositories on each call. On an
    /// EvaluationException the message is recorded and the value becomes false for variants or the
    /// declared type's default; other exceptions propagate.
    /// </summary>
    public void CalculateValue(Dictionary<string, object> env, List<string> errors, IReferenceTypeRepository referenceTypes)
    {
      try
      {
        Value = Expression.Evaluate(env, TaskManagementStandardMethods.BuildRepository(), StandardClassTypes.BuildRepository());
      }
      catch (EvaluationException ex)
      {
        errors.Add(ex.Message);
        if (Var.IsVariant) Value = false;
        else Value = DefaultValues.GetValue(new IdentifierDeclarations(referenceTypes, null).ParseTypeName(Var.Type, $"variable '{Var.Name}'"));
      }
    }
    static ILog Logger = LogManager.GetLogger(typeof(VarInstance));
  }

  public struct ScopedIdReference
  {
    public string Name { get; set; }
    public string Scope { get; set; }

    public ScopedIdReference(string name, string scope)
    {
      Name = name;
      Scope = scope;
    }
  }
  /// <summary>
  /// A null Scope marks a top-level variable; otherwise Scope names the list field whose records
  /// the variable is evaluated against.
  /// </summary>
  public struct ScopedVarDTO
  {
    public string Scope { get; set; }
    public VarDTO Var { get; set; }

    public ScopedVarDTO(string scope, VarDTO var)
    {
      Scope = scope;
      Var = var;
    }
  }
}
