using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Reads and copies property values by name through reflection.
    /// </summary>
    public static class ReflectionHelper
    {
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// The value of the public property or field called name, which may be a dotted path such
        /// as "Party.Name". A missing member, or a null object on the way, gives null.
        /// </summary>
        public static object ReadValue(string name, object data)
        {
            TryReadValue(data, name, out object value);
            return value;
        }

        /// <summary>
        /// As ReadValue, typed. A null value gives defaultValue; a missing member gives defaultValue
        /// when isOptional, else throws ArgumentException.
        /// </summary>
        public static T ReadValue<T>(object instance, string name, bool isOptional, T defaultValue = default(T))
        {
            if (!TryReadValue(instance, name, out object value))
            {
                if (isOptional)
                    return defaultValue;
                throw new ArgumentException(string.Format("'{0}' has no property '{1}'", instance?.GetType(), name), nameof(name));
            }
            return value == null ? defaultValue : (T)value;
        }

        private static bool TryReadValue(object data, string name, out object value)
        {
            value = data;
            foreach (string part in name.Split('.'))
            {
                if (value == null)
                    return true;
                Type type = value.GetType();
                PropertyInfo property = type.GetProperty(part);
                if (property != null && property.GetIndexParameters().Length == 0)
                    value = property.GetValue(value, null);
                else
                {
                    FieldInfo field = type.GetField(part);
                    if (field == null)
                    {
                        value = null;
                        return false;
                    }
                    value = field.GetValue(value);
                }
            }
            return true;
        }

        /// <summary>
        /// The type of the public property called name on type, with Nullable unwrapped, so an int?
        /// property gives int. A missing property throws ArgumentException.
        /// </summary>
        public static Type ReadPropertyType(string name, Type type)
        {
            PropertyInfo property = type.GetProperty(name);
            if (property == null)
                throw new ArgumentException(string.Format("'{0}' has no property '{1}'", type, name), nameof(name));
            return Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        }

        /// <summary>
        /// Parses s as a T (numbers and dates in the invariant culture, enums by name or number);
        /// false when s does not parse.
        /// </summary>
        public static bool TryParse<T>(string s, out T val)
        {
            val = default(T);
            try
            {
                object parsed = TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, s?.Trim());
                if (parsed == null)
                    return false;
                val = (T)parsed;
                return true;
            }
            catch (Exception e) when (e is FormatException || e is NotSupportedException || e is ArgumentException || e.InnerException is FormatException || e.InnerException is OverflowException)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies each readable and writable property in properties (all public properties of type
        /// when null) from copyFrom to copyTo.
        /// </summary>
        public static void MapProperties(object copyFrom, object copyTo, Type type, PropertyInfo[] properties)
        {
            foreach (PropertyInfo property in properties ?? type.GetProperties())
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    property.SetValue(copyTo, property.GetValue(copyFrom, null), null);
            }
        }

        /// <summary>
        /// Copies every readable and writable property, public or not, declared on copyFrom's type
        /// and each of its base types that copyTo also is, so that properties with a private setter
        /// in a base class are copied too.
        /// </summary>
        public static void MapPropertiesRecursive(object copyFrom, object copyTo)
        {
            for (Type type = copyFrom.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                if (!type.IsInstanceOfType(copyTo))
                    continue;
                foreach (PropertyInfo property in type.GetProperties(InstanceMembers | BindingFlags.DeclaredOnly))
                {
                    if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                        property.SetValue(copyTo, property.GetValue(copyFrom, null), null);
                }
            }
        }
    }
}
