/*
 * Base for enum-like classes that wrap an optional non-negative int. Equality and hashing go by
 * that int, and conversions expose it, throwing when it is absent.
 */
using System;

namespace PrivaVia.Utility {
	public class EnumBaseClass : IEquatable<EnumBaseClass> {
		protected Nullable<int> value;

		public EnumBaseClass()
			: this(null) {

		}
		protected EnumBaseClass(Nullable<int> value) {
			this.value = value;
		}

		public static explicit operator EnumBaseClass(int value) {
			// Negative numbers yield a value-less instance: (EnumBaseClass)(-1) has HasValue
			// false.
			return value >= 0 ? new EnumBaseClass(value) : new EnumBaseClass(null);
		}

		public static implicit operator Nullable<int>(EnumBaseClass ebc) {
			return ebc.value;
		}

		public static implicit operator int(EnumBaseClass ebc) {
			if (ebc.value.HasValue)
				return ebc.value.Value;
			// A value-less instance cannot convert to int and throws InvalidCastException.
			throw new System.InvalidCastException("Enum doesn't have a value");
		}

		public bool Equals(EnumBaseClass other) {
			// Requires both sides to have a value, so a value-less instance is unequal to
			// everything, itself included, both here and via ==.
			return !ReferenceEquals(other, null) && value.HasValue && other.value.HasValue ? value == other.value : false;
		}

		public override bool Equals(object obj) {
			return obj is EnumBaseClass ? Equals(obj as EnumBaseClass) : base.Equals(obj);
		}

		public override int GetHashCode() {
			// Value-less instances fall back to the reference hash, which is consistent with them
			// never being equal.
			return value.HasValue ? value.Value.GetHashCode() : base.GetHashCode();
		}

		public static bool operator ==(EnumBaseClass a, EnumBaseClass b) {
			// Two nulls are equal. A null left side is unequal to any instance, and a non-null
			// left side defers to Equals.
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(EnumBaseClass a, EnumBaseClass b) {
			return !(a == b);
		}

		public bool HasValue {
			get {
				return value.HasValue;
			}
		}
	}
}
