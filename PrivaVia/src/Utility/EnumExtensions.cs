using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;


namespace PrivaVia.Utility
{
	public static class EnumExtensions 
    {
		public static string GetEnumDescription<T>(this T enumValue) where T : Enum
		{
			// GetField returns null when the value has no single named member, such as a combined
			// flag rendered as "A, B", and the next line then throws.
			FieldInfo fi = enumValue.GetType().GetField(enumValue.ToString());
			object[] attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
			if (!attributes.Any())
				throw new InvalidOperationException("Attempted to extract the value of DescriptionAttribute on an Enum with no DescriptionAttribute");
			// Only the first DescriptionAttribute is read.
			return (attributes.First() as DescriptionAttribute).Description;
		}

		/// <summary>
		/// The members of the enum that are set in value; 0 is never returned. With onlySingleBits
		/// the combined members (more than one bit) are left out, so only the single flags come back.
		/// </summary>
		public static IEnumerable<Enum> GetFlags(this Enum value, bool onlySingleBits)
		{
			foreach (Enum member in Enum.GetValues(value.GetType()))
			{
				long bits = Convert.ToInt64(member);
				// bits & (bits - 1) clears the lowest set bit, so a nonzero result means more than
				// one bit is set. For example, 6 & 5 = 4 is skipped, while 4 & 3 = 0 is kept.
				if (bits == 0 || (onlySingleBits && (bits & (bits - 1)) != 0))
					continue;
				if (value.HasFlag(member))
					yield return member;
			}
		}

		/// <summary>
		/// The member of enum T (or of the enum under a nullable T) with the same name as value,
		/// for enums that mirror each other across assemblies. A name T lacks throws.
		/// </summary>
		public static T ToAS<T>(this Enum value)
		{
			var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			// Maps by name, not by number. Members of the two enums with the same name may
			// therefore have different values.
			return (T)Enum.Parse(target, value.ToString());
		}
	}
}
