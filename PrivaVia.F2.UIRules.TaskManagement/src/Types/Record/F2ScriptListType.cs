/*
 * Describes the script type for a list of records: it can be indexed by an integer, it can be
 * iterated, and it exposes list operations as members whose types are invokable or method types.
 * The item type is normally an F2ScriptRecordType converted from a UI rules record type with the
 * given writability. Several members cast ItemType to that class. Equality and hashing use Name,
 * which is built from the original record type's name.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record
{
    public class F2ScriptListType : Utility.Types.ExpressionType, ITypeMemberAccess, ITypeIndexable, ITypeIterable, IEquatable<F2ScriptListType>
    {
        public RecordType OrigRecordType { get; }
        public ExpressionType ItemType { get; }

        public string Name => "List(" + OrigRecordType.Name + ")";

        public F2ScriptTypeEnvironment TypeEnvironment { get; }

        /// <summary>
        /// Indexing takes one integer argument and yields the record item type.
        /// </summary>
        IReadOnlyList<ExpressionType> ITypeIndexable.ArgTypes => new[] { ExpressionType.IntegerType };

        ExpressionType ITypeIndexable.ReturnType => (F2ScriptRecordType)ItemType;

        public F2ScriptListType(ExpressionType itemType, F2ScriptTypeEnvironment typeEnvironment) : base(TypeId.Reference)
        {
            ItemType = itemType;
            TypeEnvironment = typeEnvironment;
        }

        /// <summary>
        /// The record type is converted before the body runs; the body then keeps the original for
        /// Name.
        /// </summary>
        public F2ScriptListType(RecordType recordType, F2ScriptTypeEnvironment typeEnvironment, bool isWritable) :
            this(ConvertRecordType(recordType, typeEnvironment, isWritable), typeEnvironment)
        {
            OrigRecordType = recordType;
        }
        
        private static ExpressionType ConvertRecordType(RecordType recordType, F2ScriptTypeEnvironment typeEnvironment, bool isWritable)
        {
            return F2ScriptTypeConversion.UIRulesTypeToF2Script(recordType, typeEnvironment, isWritable);
        }
        

        /// <summary>
        /// The cast requires the list's item type to be a RecordType; any other item type throws
        /// InvalidCastException here.
        /// </summary>
        public F2ScriptListType(ListType listType, F2ScriptTypeEnvironment typeEnvironment, bool isWritable) : this((RecordType)listType.ItemType, typeEnvironment, isWritable)
        {
            
        }

        public bool MemberAccessible(string member) => MemberType(member) != null;
        /// <summary>
        /// Each read builds a new type object; unknown names return null, which MemberAccessible
        /// reports as false.
        /// </summary>
        public ExpressionType MemberType(string member)
        {
            switch (member)
            {
                case "Append":
                    return Append;
                case "Delete":
                    return Delete;
                case "Update":
                    return Update;
                case "Empty":
                    return Empty;
                case "Count":
                    return Count;
                default:
                    return null;
            }
        }

        public StandardInvokableType Append_Record =>
            new StandardInvokableType(new[] {((F2ScriptRecordType) ItemType).RecordType}, ScriptTypes.Void);
        
        public StandardInvokableType Append_F2ScriptRecord =>
            new StandardInvokableType(new[] {(F2ScriptRecordType) ItemType}, ScriptTypes.Void);

        /// <summary>
        /// Groups two signatures so that Append accepts either the original record type or its
        /// script record type; the environment's type converter is passed to the group along with
        /// both.
        /// </summary>
        public StandardInvokableGroupType Append =>
            new StandardInvokableGroupType("Append", TypeEnvironment.TypeConverter,
                Append_Record,
                Append_F2ScriptRecord);
        public StandardInvokableType Delete => new StandardInvokableType(new[] {(F2ScriptRecordType) ItemType}, ScriptTypes.Void);
        /// <summary>
        /// Takes two arguments: a script record item and a value of the original record type.
        /// </summary>
        public StandardInvokableType Update => new StandardInvokableType(new[] {(ItemType), ((F2ScriptRecordType) ItemType).RecordType}, ScriptTypes.Void);

        /// <summary>
        /// Each method type pairs this list type with a new method implementation object on every
        /// read.
        /// </summary>
        public MethodType Empty => new MethodType(this, new EmptyMethod());
        public MethodType Where => new MethodType(this, new WhereMethod());
        public MethodType Count => new MethodType(this, new CountMethod());
        public MethodType Any => new MethodType(this, new AnyMethod());
        public MethodType All => new MethodType(this, new AllMethod());
        public MethodType Fold => new MethodType(this, new FoldMethod());

        /// <summary>
        /// Lists compare equal when their names match. Example: any two lists over a record type
        /// named Orders are both "List(Orders)", whatever their writability or environment.
        /// </summary>
        public bool Equals(F2ScriptListType other) => Name == other.Name;

        public override bool Equals(object obj) => this.CastEquals(obj);
        /// <summary>
        /// Combines a fixed seed, the class and Name, matching Equals, which compares Name only.
        /// </summary>
        public override int GetHashCode() => 10007.HashWith(typeof(F2ScriptListType)).HashWith(Name);
    }
}
