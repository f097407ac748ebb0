/*
 * Describes a record's field data as a type whose members can be read and assigned. Each record
 * property becomes a member whose type is the property's type converted to script form with the
 * same writability. That conversion runs once, on the first member query, through a Lazy
 * dictionary. Assignment is allowed only when the type was built writable and the member exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record
{
    public class F2ScriptRecordFieldDataType : Utility.Types.ExpressionType, ITypeMemberAccess, ITypeMemberAssign, IEquatable<F2ScriptRecordFieldDataType>
    {
        public string Name => "Record FieldData";
        public RecordType RecordType { get; }
        public bool IsWritable { get; }
        
        public Lazy<IReadOnlyDictionary<string, ExpressionType>> Properties { get; }
		public F2ScriptRecordFieldDataType(RecordType record, F2ScriptTypeEnvironment typeEnvironment, bool isWritable) : base(TypeId.Reference)
		{
			RecordType = record;
            IsWritable = isWritable;
            // ToDictionary throws ArgumentException if two properties share a name, and this
            // surfaces on the first member query rather than at construction.
            Properties = new Lazy<IReadOnlyDictionary<string, ExpressionType>>(() => record.Properties.ToDictionary(
                p => p.Name,
                p => F2ScriptTypeConversion.UIRulesTypeToF2Script(p.Type, typeEnvironment, isWritable)));
		}

		public ExpressionType MemberType(string member) => Properties.Value[member];
		public bool MemberAccessible(string member) => Properties.Value.ContainsKey(member);
		public bool MemberAssignable(string member)
		{
            if (!IsWritable)
                return false;

            return Properties.Value.ContainsKey(member);
        }
		
		/// <summary>
		/// Only the record type name is compared, so writable and read-only views of the same
		/// record compare equal.
		/// </summary>
		public bool Equals(F2ScriptRecordFieldDataType other) => RecordType.Name == other.RecordType.Name;

		public override bool Equals(object obj) => this.CastEquals(obj);
		public override int GetHashCode() => 10007.HashWith(typeof(F2ScriptRecordFieldDataType)).HashWith(RecordType.Name);
    }
}
