/*
 * Gives scripts access to one record of a named list in a case. The list name and index are copied
 * from a RecordScopeSpecifier. The list and record are fetched again from the case's FieldData on
 * every access, with nothing cached. The scope's type is built from the case type's list type for
 * ListName.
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

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values;
public class F2ScriptRecordScope: IValueMemberAccess
{

  /// <summary>
  /// A new scope type is requested on every read. GetListType is passed wrapped in Value.Lazy
  /// instead of being called here.
  /// </summary>
  public F2ScriptRecordScopeType Type => 
    ExtendableTypeFactory.Value.RecordScope(Value.Lazy(GetListType));
  ITypeMemberAccess IValueMemberAccess.Type => Type;
  ExpressionType IValue.Type => Type;
  
  public string ListName { get; }
  public int Index { get; }
  private F2ScriptCase Case { get; }

  public F2ScriptRecordScope(RecordScopeSpecifier scope, F2ScriptCase c)
  {
    ListName = scope.ListName;
    Index = scope.Index;
    Case = c;
  }

  private F2ScriptListType GetListType()
  {
    var caseType = Case.Type;
    return caseType.GetListType(ListName);
  }

  private F2ScriptList GetList()
  {
    var fieldData = (F2ScriptFieldData)Case.AccessMember("FieldData");
    return (F2ScriptList)fieldData.AccessMember(ListName);
  }

  private F2ScriptRecord GetRecord()
  {
    IValueIndexable? list = GetList();
    // The record is fetched by invoking the list as an indexable with Index as its only argument.
    return (F2ScriptRecord)list?.Invoke(new object[]{Index})!;
  }

  public object AccessMember(string member)
  {
    return member switch
    {
      "ListName" => ListName,
      "Index" => Index,
      "CurrentList" => GetList(),
      "CurrentRecord" => GetRecord(),
      _ => null
    };
  }
}
