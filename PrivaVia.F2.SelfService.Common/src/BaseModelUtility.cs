/*
 * Sets a property through reflection, parsing a string into an enum value when the property's type
 * is generic over an enum, as a nullable enum is; any other value is assigned as given.
 */
using System.Reflection;

namespace PrivaVia.F2.SelfService.Common
{
  public static class BaseModelUtility
    {
        /// <summary>
        /// True only when the type is generic, its first type argument is an enum, and the value is
        /// a string.
        /// </summary>
        public static bool IsValidEnum(System.Type propertyType, object propertyValue)
        {
            return propertyType.IsGenericType &&
                   propertyType.GenericTypeArguments[0].IsEnum && propertyValue is string;
        }

        /// <summary>
        /// Enum.Parse throws if the text names no member of that enum.
        /// </summary>
        public static void AssignEnumPropertyFromString(PropertyInfo prop, object obj, string propertyValue)
        {
            var newVal = System.Enum.Parse(prop.PropertyType.GenericTypeArguments[0], 
                propertyValue);
            prop.SetValue(obj, newVal);
        }

        public static void AssignProperty(PropertyInfo prop, object obj, object propertyValue)
        {
            if (IsValidEnum(prop.PropertyType, propertyValue))
            {
                AssignEnumPropertyFromString(prop, obj, (string)propertyValue);
            }
            else
            {
                prop.SetValue(obj, propertyValue);
            }
        }
    }
}
