using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace PrivaVia.Utility
{
	/// <summary>
	/// Shows enum values by their [Description] text, localized; as a TypeConverter it does so
	/// wherever the enum is converted to a string for display. Reading text back goes by member
	/// name, as for any enum.
	/// </summary>
	public class EnumLocalizer : EnumConverter
	{
		public EnumLocalizer(Type type) : base(type)
		{
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value != null && EnumType.IsInstanceOfType(value))
				return GetEnumDescription(EnumType, value, true);
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public static string GetEnumDescription(Enum value, bool translated = false)
		{
			return GetEnumDescription(value.GetType(), value, translated);
		}

		/// <summary>
		/// The member's Description text, or its name when it has none (the number when no member
		/// has the value); localized when translated is set.
		/// </summary>
		public static string GetEnumDescription(Type enumType, object value, bool translated = false)
		{
			string name = Enum.GetName(enumType, value);
			string text = (name == null ? null : enumType.GetField(name).GetCustomAttribute<DescriptionAttribute>()?.Description)
				?? Enum.ToObject(enumType, value).ToString();
			return translated ? FileLocalizer.Default.Localize(text) : text;
		}
	}
}
