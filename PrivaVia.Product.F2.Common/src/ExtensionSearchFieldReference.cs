/*
 * Identifies one typed, numbered slot of the extension search data and converts field type names
 * between text and enum. GetFieldType parses the names "bool", "int", "string" and "date"
 * regardless of case, while GetFieldTypeKey and ToString produce keys such as "Int3" or "Date2".
 */
using System;

namespace PrivaVia.Product.F2.Common
{
    public class ExtensionSearchFieldReference
    {
        public enum FieldTypeEnum
        {
            Bool,
            Int,
            String,
            DateTime,
        }

        /// <summary>
        /// t must be non-null. Any other name, such as "B", throws InvalidOperationException naming
        /// the process and column.
        /// </summary>
        public static FieldTypeEnum GetFieldType(string t, string processName, string columnName)
        {
            var lt = t.ToLower();

            if (lt == "bool") return FieldTypeEnum.Bool;
            if (lt == "int") return FieldTypeEnum.Int;
            if (lt == "string") return FieldTypeEnum.String;
            if (lt == "date") return FieldTypeEnum.DateTime;

            throw new InvalidOperationException($"Invalid extension search data field type {t} for {processName}.{columnName} (expected B,I,S or D)");
        }

        /// <summary>
        /// A value outside the four named members, such as one cast from an int, yields "UNKNOWN".
        /// </summary>
        public static string GetFieldTypeKey(FieldTypeEnum t)
        {
            if (t == FieldTypeEnum.Bool) return "Bool";
            if (t == FieldTypeEnum.Int) return "Int";
            if (t == FieldTypeEnum.String) return "String";
            if (t == FieldTypeEnum.DateTime) return "Date";
            return "UNKNOWN";
        }

        public FieldTypeEnum FieldType { get; set; }
        public int FieldNumber { get; set; }

        public ExtensionSearchFieldReference()
        {

        }

        public ExtensionSearchFieldReference(FieldTypeEnum type, int number)
        {
            FieldType = type;
            FieldNumber = number;
        }

        /// <summary>
        /// A DateTime slot with number 4 yields "Date4".
        /// </summary>
        public override string ToString()
        {
            return GetFieldTypeKey(FieldType) + FieldNumber;
        }
    }
}
