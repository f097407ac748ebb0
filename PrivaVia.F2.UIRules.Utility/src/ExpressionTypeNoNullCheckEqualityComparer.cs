/*
 * Compares expression types by kind and, for class, enumeration, list, record, set and reference
 * kinds, by name. For a set, the name compared is that of the set's enumeration. Other kinds count
 * as equal once their base type ids match. GetHashCode hashes the same base id and name that
 * Equals compares, so equal types always hash alike and can be used as dictionary or set keys.
 * Neither argument is checked for null, so passing null throws when BaseType is read.
 */
using System.Collections.Generic;
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility
{
	public class ExpressionTypeNoNullCheckEqualityComparer
		: IEqualityComparer<ExpressionType>
	{
		#region IEqualityComparer<ExpressionType> Members

		public bool Equals(ExpressionType x, ExpressionType y)
		{
			// Different kinds are never equal; past this line both values share the kind switched
			// on below.
			if (x.BaseType != y.BaseType) return false;

			switch (x.BaseType)
			{
				case ExpressionType.TypeId.Class:
					return ClassTypeEquals(x, y);
				case ExpressionType.TypeId.Enumeration:
					return EnumerationTypeEquals(x, y);
				case ExpressionType.TypeId.List:
					return ListTypeEquals(x, y);
				case ExpressionType.TypeId.Record:
					return RecordTypeEquals(x, y);
				case ExpressionType.TypeId.Set:
					return SetTypeEquals(x, y);
				case ExpressionType.TypeId.Reference:
					return ReferenceTypeEquals(x, y);
			}

			// Kinds not listed compare equal on base type alone.
			return true;
		}

		private bool ClassTypeEquals(ExpressionType x, ExpressionType y)
		{
			// The pattern checks return false rather than throwing when a value's runtime class
			// does not match its BaseType; object.Equals treats two null names as equal.
			return (x is ClassType xClassType) && 
				(y is ClassType yClassType) && 
				object.Equals(xClassType.ClassTypeDefinition.Name, yClassType.ClassTypeDefinition.Name);
		}

		private bool EnumerationTypeEquals(ExpressionType x, ExpressionType y)
		{
			return (x is EnumerationType xEnumerationType) &&
				(y is EnumerationType yEnumerationType) &&
				object.Equals(xEnumerationType.Name, yEnumerationType.Name);
		}

		private bool ListTypeEquals(ExpressionType x, ExpressionType y)
		{
			return (x is ListType xListType) &&
				(y is ListType yListType) &&
				object.Equals(xListType.Name, yListType.Name);
		}

		private bool RecordTypeEquals(ExpressionType x, ExpressionType y)
		{
			return (x is RecordType xRecordType) &&
				(y is RecordType yRecordType) &&
				object.Equals(xRecordType.Name, yRecordType.Name);
		}

		private bool SetTypeEquals(ExpressionType x, ExpressionType y)
		{
			return (x is SetType xSetType) &&
				(y is SetType ySetType) &&
				object.Equals(xSetType.Enumeration.Name, ySetType.Enumeration.Name);
		}

		private bool ReferenceTypeEquals(ExpressionType x, ExpressionType y)
		{
			return (x is ReferenceType xReferenceType) &&
				(y is ReferenceType yReferenceType) &&
				object.Equals(xReferenceType.ReferenceTypeDefinition.Name, yReferenceType.ReferenceTypeDefinition.Name);
		}

		public int GetHashCode(ExpressionType obj)
		{
			// Seeding with the kind's hash keeps, for example, a record and a list that share a
			// name from hashing alike.
			var hashCode = obj.BaseType.GetHashCode();

			switch (obj.BaseType)
			{
				case ExpressionType.TypeId.Class:
					return hashCode.HashWith(((ClassType)obj).ClassTypeDefinition.Name);
				case ExpressionType.TypeId.Enumeration:
					return hashCode.HashWith(((EnumerationType)obj).Name);
				case ExpressionType.TypeId.List:
					return hashCode.HashWith(((ListType)obj).Name);
				case ExpressionType.TypeId.Record:
					return hashCode.HashWith(((RecordType)obj).Name);
				case ExpressionType.TypeId.Set:
					return hashCode.HashWith(((SetType)obj).Enumeration.Name);
				case ExpressionType.TypeId.Reference:
					return hashCode.HashWith(((ReferenceType)obj).ReferenceTypeDefinition.Name);
			}

			// Other kinds hash by base type only, matching the fallback in Equals.
			return hashCode;
		}

		#endregion
	}
}
