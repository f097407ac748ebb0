/*
 * Converts types from the UI rules type system into their script counterparts, and keeps shared
 * instances of the fixed script types. UIRulesTypeToF2Script wraps lists and records with the
 * given type environment and writability. It maps a case reference to a case type from the
 * installed factory and returns every other type unchanged. F2ScriptTypes creates each type on
 * first read and returns the same object afterwards. Each of its list types is named after its
 * item type, with the name in brackets.
 */
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
	public static class F2ScriptTypeConversion
	{
        /// <summary>
        /// Example: a ListType of records with isWritable true becomes an F2ScriptListType whose
        /// item type is a writable F2ScriptRecordType, because the list constructor converts its
        /// record type through this same method. A case reference always becomes a non-writable,
        /// non-imported case type, whatever isWritable is.
        /// </summary>
        public static ExpressionType UIRulesTypeToF2Script(this ExpressionType origType, F2ScriptTypeEnvironment typeEnvironment, bool isWritable = false)
        {
            switch (origType)
            {
                case ListType listType:
                    return new F2ScriptListType(listType, typeEnvironment, isWritable);
                case RecordType recordType:
                    return new F2ScriptRecordType(recordType, typeEnvironment, isWritable);
                case CaseReferenceType _:
                    return ExtendableTypeFactory.Value.Case(typeEnvironment, false, false);
                default:
                    return origType;
            }
        }
    }

    public static class F2ScriptTypes
    {
        /// <summary>
        /// Each backing field stays null until its property is first read; the ?? assignment then
        /// stores the new instance, and later reads return it.
        /// </summary>
        private static F2ScriptEnumManagementType _enumManagement;
        public static F2ScriptEnumManagementType EnumManagement => _enumManagement ?? (_enumManagement = new F2ScriptEnumManagementType());
        
        private static F2ScriptEnumItemType _enumItem;
        public static F2ScriptEnumItemType EnumItem => _enumItem ?? (_enumItem = new F2ScriptEnumItemType());

        private static ListType _enumItemList;

        /// <summary>
        /// Reading this also creates EnumItem if it does not exist yet. Example: an item type named
        /// X gives the list name "[X]".
        /// </summary>
        public static ListType EnumItemList =>
            _enumItemList ?? (_enumItemList = new ListType("[" + F2ScriptTypes.EnumItem.Name + "]", F2ScriptTypes.EnumItem));
        
        private static F2ScriptEnumTypeType _enumType;
        public static F2ScriptEnumTypeType EnumType => _enumType ?? (_enumType = new F2ScriptEnumTypeType());

        private static F2ScriptPartyType _party;
        public static  F2ScriptPartyType Party => _party ?? (_party = new F2ScriptPartyType());
        
        private static ListType _partyList;

        /// <summary>
        /// Built from the cached Party instance, so the list's item type and Party refer to the
        /// same object.
        /// </summary>
        public static ListType PartyList =>
            _partyList ?? (_partyList = new ListType("[" + F2ScriptTypes.Party.Name + "]", F2ScriptTypes.Party));
        
        
        private static F2ScriptPartyGroupType _partyGroup;
        public static  F2ScriptPartyGroupType PartyGroup => _partyGroup ?? (_partyGroup = new F2ScriptPartyGroupType());
        
        private static ListType _partyGroupList;

        public static ListType PartyGroupList =>
            _partyGroupList ?? (_partyGroupList = new ListType("[" + F2ScriptTypes.PartyGroup.Name + "]", F2ScriptTypes.PartyGroup));

        private static F2ScriptPartyGroupReferenceType _partyGroupReference;
        public static F2ScriptPartyGroupReferenceType PartyGroupReference => _partyGroupReference ?? (_partyGroupReference = new F2ScriptPartyGroupReferenceType());
        
        private static F2ScriptPartyReferenceType _partyReference;
        public static F2ScriptPartyReferenceType PartyReference => _partyReference ?? (_partyReference = new F2ScriptPartyReferenceType());

        private static F2ScriptAssertType _assert;
        public static F2ScriptAssertType Assert => _assert ?? (_assert = new F2ScriptAssertType());
        
        private static F2ScriptDocumentReferenceType _documentReference;
        public static F2ScriptDocumentReferenceType DocumentReference => _documentReference ?? (_documentReference = new F2ScriptDocumentReferenceType());

        private static ListType _documentReferenceList;
        public static ListType DocumentReferenceList => _documentReferenceList ?? (_documentReferenceList = new ListType("[" + F2ScriptTypes.DocumentReference.Name + "]", F2ScriptTypes.DocumentReference));

        /// <summary>
        /// Unlike the members above, this is set when the class initializes rather than on first
        /// read: an invokable that takes no arguments and returns bool.
        /// </summary>
        public static Utility.Calculation.Types.StandardInvokableType Empty =
            new Utility.Calculation.Types.StandardInvokableType(new ExpressionType[]{}, ExpressionType.BoolType);
    }
}
