/*
 * Provides a replaceable global factory for script types. ExtendableTypeFactory.Value holds the
 * current IExtendableTypeFactory and starts as SharedExtendableTypeFactory. Case, Dossier and Enum
 * are virtual, so a derived factory can supply its own types, and EnumList picks up an overridden
 * Enum because it calls through that method. Every method builds a new object on each call. List
 * methods wrap the item type in a ListType named with the item's name in brackets.
 */
using System;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Values;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction
{
    public static class ExtendableTypeFactory
    {
        /// <summary>
        /// Assigning a different factory changes what later reads of Value return;
        /// F2ScriptPartyType's static member table reads it only once.
        /// </summary>
        public static IExtendableTypeFactory Value { get; set; } = new SharedExtendableTypeFactory();
    }

    public class SharedExtendableTypeFactory : IExtendableTypeFactory
    {
        public virtual PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.F2ScriptCaseType Case(F2ScriptTypeEnvironment typeEnvironment,
            bool isWritable, bool isImported) => new F2ScriptCaseType(typeEnvironment, isWritable, isImported);

        public virtual PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.F2ScriptDossierType Dossier(F2ScriptTypeEnvironment typeEnvironment
        ) => new F2ScriptDossierType(typeEnvironment);

        public virtual PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.F2ScriptEnumType Enum() => new F2ScriptEnumType();

        /// <summary>
        /// Example: if Enum returns a type named E, the list is named "[E]".
        /// </summary>
        public ListType EnumList()
        {
            var enumType = Enum();
            return new ListType("[" + enumType.Name + "]", enumType);
        }

        public F2ScriptEnumItemType EnumItem() => new F2ScriptEnumItemType();

        public ListType EnumItemList()
        {
            var enumType = EnumItem();
            return new ListType("[" + enumType.Name + "]", enumType);
        }

        public F2ScriptEnumTypeType EnumType() => new F2ScriptEnumTypeType();

        public F2ScriptPartyType Party() => new F2ScriptPartyType();
        
        /// <summary>
        /// Same bracket naming as the enum lists; the local here holds a party type.
        /// </summary>
        public ListType PartyList()
        {
            var enumType = Party();
            return new ListType("[" + enumType.Name + "]", enumType);
        }
        
        public F2ScriptPartyGroupType PartyGroup() => new F2ScriptPartyGroupType();
        
        public ListType PartyGroupList()
        {
            var enumType = PartyGroup();
            return new ListType("[" + enumType.Name + "]", enumType);
        }

        public F2ScriptPartyGroupReferenceType PartyGroupReference() => new F2ScriptPartyGroupReferenceType();
        public F2ScriptPartyReferenceType PartyReference() => new F2ScriptPartyReferenceType();
        public F2ScriptAssertType Assert() => new F2ScriptAssertType();
        public F2ScriptDocumentReferenceType DocumentReference() => new F2ScriptDocumentReferenceType();
        
        public ListType DocumentReferenceList()
        {
            var enumType = DocumentReference();
            return new ListType("[" + enumType.Name + "]", enumType);
        }

        public F2ScriptRecordScopeType RecordScope(IValue<F2ScriptListType> listType) => new F2ScriptRecordScopeType(listType);
        
        /// <summary>
        /// Same shape as F2ScriptTypes.Empty, a no-argument invokable returning bool, but a new
        /// instance on every call.
        /// </summary>
        public Utility.Calculation.Types.StandardInvokableType Empty() =>
            new Utility.Calculation.Types.StandardInvokableType(new ExpressionType[] { }, ExpressionType.BoolType);
    }
}
