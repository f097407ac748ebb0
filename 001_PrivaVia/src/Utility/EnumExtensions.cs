using System;
using System.Linq;
using System.ComponentModel;
using System.Reflection;


namespace PrivaVia.Utility
{
	public static class EnumExtensions 
    {
		public static string GetEnumDescription<T>(this T enumValue) where T : Enum
		{
			FieldInfo fi = enumValue.GetType().GetField(enumValue.ToString());
			object[] attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
			if (!attributes.Any())
				throw new InvalidOperationException("Attempted to extract the value of DescriptionAttribute on an Enum with no DescriptionAttribute");
			return (attributes.First() as DescriptionAttribute).Description;
		}
	}
}
