/*
 * Models a type with a single value: every instance is equal to every other, hashes alike and
 * compares as zero. It also enumerates as a one-element sequence holding that value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace PrivaVia.Functional
{
	public struct UnitType : IEquatable<UnitType>, IComparable, IComparable<UnitType>, IEnumerable<UnitType>
	{
		public static UnitType Value => _value;

		public override string ToString()
		{
			return "()";
		}

		public override int GetHashCode()
		{
			return 1500450271;
		}

		public override bool Equals(object obj)
		{
			return obj is UnitType;
		}

		public bool Equals(UnitType other)
		{
			return true;
		}

		public int CompareTo(object obj)
		{
			// Anything that is not a UnitType, including null, sorts before it.
			return obj is UnitType ? 0 : -1;
		}

		public int CompareTo(UnitType other)
		{
			return 0;
		}

		public IEnumerator<UnitType> GetEnumerator()
		{
			yield return Value;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Never assigned, so it keeps the default value of the struct.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly static UnitType _value;
	}
}
