/*
 * Exposes a case's script variables. The type comes from the case's transformed identifier
 * declarations and its import flag. Reads look the name up in the case's transformed calculation
 * environment.
 */
#nullable enable
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Values;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Record;
using PrivaVia.F2.UIRules.Utility.Calculation.Values;
namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values;
public class F2ScriptVariables: IValueMemberAccess
{
  public F2ScriptCase Case { get; }
  public F2ScriptVariablesType Type { get; }
  ITypeMemberAccess IValueMemberAccess.Type => Type;
  ExpressionType IValue.Type => Type;

  public F2ScriptVariables(F2ScriptCase scase)
  {
    Case = scase;
    Type = new F2ScriptVariablesType(scase.TransformedIdentifierDeclarations.Value, scase.IsImported);
  }
  /// <summary>
  /// Looks the value up at access time, so every read sees the environment's current contents. An
  /// unknown name behaves however that indexer does.
  /// </summary>
  public object AccessMember(string member) => Case.TransformedCalculationEnvironment.Value[member];
}
