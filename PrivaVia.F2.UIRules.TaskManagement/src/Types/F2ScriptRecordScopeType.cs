/*
 * Describes the type of a record scope: a reference-kind type with four fixed members, two of
 * which resolve to the scoped list type and its item type. The list type is held behind an IValue.
 * The case-based constructor passes its lookup of the case's FieldData member to Value.Lazy as a
 * lambda rather than performing it in the constructor body.
 */
using System;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Values;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
    public class F2ScriptRecordScopeType : Utility.Types.ExpressionType, ITypeMemberAccess
    {
        private IValue<F2ScriptListType> ListType { get;  }

        public string Name => "RecordScope";
        public F2ScriptRecordScopeType(IValue<F2ScriptListType> listType) : base(TypeId.Reference)
        {
            ListType = listType;
        }
        
        public F2ScriptRecordScopeType(F2ScriptCaseType caseType, string listName) : this(Value.Lazy(() => GetListType(caseType, listName)))
        {
        }

        /// <summary>
        /// Both casts throw InvalidCastException if FieldData or the named list is not of the
        /// expected script type.
        /// </summary>
        private static F2ScriptListType GetListType(F2ScriptCaseType caseType, string listName)
        {
            var fieldData = (F2ScriptFieldDataType) caseType.MemberType("FieldData");
            return (F2ScriptListType) fieldData.MemberType(listName);
        }

        /// <summary>
        /// Unknown names return null, which MemberAccessible reports as false.
        /// </summary>
        public ExpressionType MemberType(string member)
        {
            switch (member)
            {
                case "ListName":
                    return ExpressionType.StringType;
                case "Index":
                    return ExpressionType.IntegerType;
                case "CurrentList":
                    return ListType.Value;
                case "CurrentRecord":
                    return ListType.Value.ItemType;
                default:
                    return null;
            }
        }

        public bool MemberAccessible(string member) => MemberType(member) != null;
        
        /// <summary>
        /// Equality ignores the list type, so scopes over different lists compare equal.
        /// </summary>
        public override bool Equals(object obj) => obj is F2ScriptRecordScopeType;
        public override int GetHashCode() => typeof(F2ScriptRecordScopeType).GetHashCode();
    }
}
