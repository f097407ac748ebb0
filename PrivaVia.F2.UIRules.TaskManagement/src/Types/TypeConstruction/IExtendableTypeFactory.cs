/*
 * Declares factory methods that each return one script type descriptor. Case and Dossier take a
 * type environment, RecordScope takes its list type wrapped in IValue, and the rest take nothing.
 * The list-returning methods name ListType by its full Utility.Types path, and Empty names
 * StandardInvokableType by its Calculation.Types path.
 */
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Values;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;

public interface IExtendableTypeFactory
{
    /// <summary>
    /// Both flags default to false, so callers may omit them.
    /// </summary>
    F2ScriptCaseType Case(F2ScriptTypeEnvironment typeEnvironment, bool isWritable = false, bool isImported = false);
    F2ScriptDossierType Dossier(F2ScriptTypeEnvironment typeEnvironment);
    F2ScriptEnumType Enum();
    PrivaVia.F2.UIRules.Utility.Types.ListType EnumList();
    F2ScriptEnumItemType EnumItem();
    PrivaVia.F2.UIRules.Utility.Types.ListType EnumItemList();
    F2ScriptEnumTypeType EnumType();
    F2ScriptPartyType Party();
    PrivaVia.F2.UIRules.Utility.Types.ListType PartyList();
    F2ScriptPartyGroupType PartyGroup();
    PrivaVia.F2.UIRules.Utility.Types.ListType PartyGroupList();
    F2ScriptPartyGroupReferenceType PartyGroupReference();
    F2ScriptPartyReferenceType PartyReference();
    F2ScriptAssertType Assert();
    F2ScriptDocumentReferenceType DocumentReference();
    PrivaVia.F2.UIRules.Utility.Types.ListType DocumentReferenceList();
    F2ScriptRecordScopeType RecordScope(IValue<F2ScriptListType> listType);
    PrivaVia.F2.UIRules.Utility.Calculation.Types.StandardInvokableType Empty();
}
