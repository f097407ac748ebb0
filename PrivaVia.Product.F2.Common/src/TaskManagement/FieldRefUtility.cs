/*
 * Describes a reference to a field by its name, kind, format and autocomplete, with value
 * equality. Static helpers tag field names with a prefix and turn a value into display text. They
 * resolve text against a field table: prefixed text yields that field's display value, text that
 * is itself a key with a string value yields that string, and any other text goes to MergeText.
 * FieldRefInfo describes how an element's value was obtained.
 */
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using PrivaVia.Comparison;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class FieldReference
    {
        public enum ReferenceType
        {
            GlobalDataField,
            DisplayField,
            ListField,
            MemberField,
            VariableField,
            RelatedGlobalMemberField,
            Document,
            DynamicIdentifier
        }

        public ReferenceType Type { get; protected set; }
        public bool IsIndirect { get; protected set; }
        public string Name { get; protected set; }
        public string Format { get; protected set; }
        public AutoCompleteDefinition AutoComplete { get; protected set; }

        /// <summary>
        /// Filled on the first GetHashCode call and never reset, so it keeps the Name, Type and
        /// Format that held at that moment.
        /// </summary>
        private int? _hashCode = null;

        public FieldReference(string name, ReferenceType type, string format = null, AutoCompleteDefinition autoComplete = null, bool isIndirect = false)
        {
            Name = name;
            Type = type;
            Format = format;
            AutoComplete = autoComplete;
            IsIndirect = isIndirect;
        }

        public override string ToString()
        {
            return Name;
        }

        public override int GetHashCode()
        {
            // Only Name, Type and Format feed the hash. Equals checks these three and more, so any
            // two equal references also get equal hashes.
            if (!_hashCode.HasValue)
                _hashCode = 10007
                    .HashWith(Name)
                    .HashWith(Type)
                    .HashWith(Format)
                    ;

            return _hashCode.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is not FieldReference other)
                return false;

            // IsIndirect is ignored here, and AutoComplete is compared only by Key. The
            // null-presence check keeps a null AutoComplete from matching one whose Key is null,
            // since both sides of the ?.Key test would then be null.
            return Name == other.Name && Type == other.Type && Format == other.Format
                && (AutoComplete == null) == (other.AutoComplete == null)
                && AutoComplete?.Key == other.AutoComplete?.Key;
        }
    }

    public static class FieldRefUtility
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Text starting with this prefix names a field; any other text is treated as literal or
        /// merge text.
        /// </summary>
        private static string FieldRefMagicPrefix = "$##$";

        public static string FieldName2MarkedField(string fieldName)
        {
            // Null stays null; for example "Amount" becomes "$##$Amount".
            return fieldName == null ? null : string.Format("{0}{1}", FieldRefMagicPrefix, fieldName);
        }

        public static string MarkedField2FieldName(string markedField)
        {
            // "$##$Amount" gives "Amount" and a bare "$##$" gives an empty name. Unprefixed text
            // and null give null.
            return IsMarkedField(markedField) ? markedField.Substring(FieldRefMagicPrefix.Length) : null;
        }

        public static bool IsMarkedField(string text)
        {
            return text?.StartsWith(FieldRefMagicPrefix) ?? false;
        }

        /// <summary>
        /// Null gives an empty string. Dates use the current culture's short date pattern with no
        /// time. Booleans go through the localizer, and int and long use the invariant culture.
        /// </summary>
        public static string DisplayValue(object value)
        {
            if (value == null)
                return "";
            if (value is DateTime)
                return ((DateTime) value).ToString("d"); // ToString: only date
            if (value is bool)
                return (bool) value
                    ? _("True")
                    : _("False");
            if (value is int)
            {
                var v = (int) value;
                return v.ToString(CultureInfo.InvariantCulture);
            }
            if (value is long)
            {
                var v = (long) value;
                return v.ToString(CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }

        /// <summary>
        /// With allowNull false, a null value is rejected; any type outside the listed five is also
        /// rejected.
        /// </summary>
        public static bool IsSimpleFieldValue(object value, bool allowNull = true) =>
            (value == null && allowNull)
            || value is string
            || value is int
            || value is long
            || value is DateTime
            || value is bool;

        /// <summary>
        /// Adapts the Hashtable to the shared overload and passes the table itself on for
        /// MergeText.
        /// </summary>
        public static string GetMergedValue(string text, Hashtable fields)
        {
            return GetMergedValue(text,
                containsKey: fields.ContainsKey,
                get:         f => fields[f],
                fields);
        }

        public static string GetMergedValue(string text, IReadOnlyDictionary<string, object> fields)
        {
            return GetMergedValue(text,
                containsKey: fields.ContainsKey,
                get:         f => fields[f],
                fields);
        }

        /// <summary>
        /// For example, with fields {"Name": "Ann"}, both "$##$Name" and "Name" give "Ann".
        /// "$##$Other" gives null, and any other text is handed to MergeText.
        /// </summary>
        private static string GetMergedValue(string text, Func<string, bool> containsKey, Func<string, object> get, object fields)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            string fieldValue;

            if (IsMarkedField(text))
            {
                string fieldName = MarkedField2FieldName(text);

                // A missing field gives null, but a present field holding null gives "" through
                // DisplayValue.
                if (containsKey(fieldName))
                {
                    // Use value for specified field
                    fieldValue = DisplayValue(get(fieldName));
                    return fieldValue;
                }
                else
                {
                    // Field reference is unknown, return null
                    return null;
                }
            }

            // Checking containsKey first avoids reading a missing key, which would throw on a
            // dictionary. A key whose value is not a string falls through to MergeText.
            if (containsKey(text) && (fieldValue = get(text) as string) != null)
            {
                // Use value for specified field
                return fieldValue;
            }

            // Do standard field merging on text
            return text.MergeText(fields);
        }

        /// <summary>
        /// Reports the field name for prefixed references and the raw text otherwise, together with
        /// the resulting value.
        /// </summary>
        public static string FieldRefInfo(string fieldRef, string value, string elementName)
        {
            if (IsMarkedField(fieldRef))
            {
                return $"Element '{elementName}' with FieldName=\"{MarkedField2FieldName(fieldRef)}\" has value '{value}'";
            }
            else
            {
                return $"Element '{elementName}' with Value=\"{fieldRef}\" has merged value '{value}'";
            }
        }
    }
}
