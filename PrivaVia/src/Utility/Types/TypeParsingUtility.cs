/*
 * Converts AppSettings strings into typed objects, checks in advance whether a string would
 * convert, and describes types as readable, localized text. CanConvertAppSettingStringToType and
 * LoadFromAppSettingValue test the type in the same order: Type, single-argument generic
 * collections, arrays, Dictionary-compatible types, tuples, TimeSpan, and last a TypeDescriptor
 * converter with the invariant culture. Only the check has an extra Uri step before that
 * converter. Both recurse into element, key, value and item types. Lists split on commas,
 * dictionaries split entries on commas and a key from its values on '#', and tuples are written
 * "<a;b>". FromTypeToHumanReadableForm describes these same shapes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;
using PrivaVia.StringUtility;

namespace PrivaVia.Utility.Types
{
    /// <summary>
    /// Implements parsing and formatting methods used for converting between strings of AppSettings 
    /// and objects for use in the program.
    /// 
    /// It also includes methods for presenting objects in a human readable form.
    /// </summary>
    public static class TypeParsingUtility
    {
        /// <summary>
        /// Receives a Debug message each time a CanConvert check catches an exception, so a
        /// rejected setting still leaves its reason in the log.
        /// </summary>
        private readonly static Log.ILog Logger = Log.LogManager.GetLogger(typeof(TypeParsingUtility));
        /// <summary>
        /// Short alias for the default localizer, so every user-facing message and type name below
        /// is written as _("text") or _("format", arg).
        /// </summary>
        private readonly static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// A doubled comma ",," becomes this marker before a list is split on single commas, then
        /// turns back into one literal comma inside its element; e.g. "a,,b,c" yields the two
        /// elements "a,b" and "c".
        /// </summary>
        public static readonly string EscapedComma = "$escapedcomma$";
        /// <summary>
        /// Same device for tuples: ";;" survives the split on ';' as one literal semicolon within a
        /// tuple item.
        /// </summary>
        public static readonly string EscapedSemiColon = "$escapedsemicolon$";

        #region CanConvert

        /// <summary>
        /// Used for single-argument generic collections, whose only generic argument is the element
        /// type.
        /// </summary>
        private static bool CheckAppSettingEnumerable(string input, Type type)
        {
            return CheckEnumerableHelper(input, type.GenericTypeArguments.FirstOrDefault());
        }

        private static bool CheckAppSettingArray(string input, Type type)
        {
            return CheckEnumerableHelper(input, type.GetElementType());
        }

        /// <summary>
        /// Empty or null input counts as convertible, which matches the parse side turning empty
        /// input into an empty collection. Each element is checked recursively, so nested element
        /// types are validated the same way they are loaded.
        /// </summary>
        private static bool CheckEnumerableHelper(string input, Type elementType)
        {
            if (string.IsNullOrEmpty(input))
                return true;

            // Outer whitespace is trimmed before the escape is applied; single elements are not
            // trimmed here, but the converter fallback trims each one.
            string[] values = input.Trim().Replace(",,", EscapedComma).Split(new[] { ',' });
            foreach (var value in values)
            {
                if (!CanConvertAppSettingStringToType(value.Replace(EscapedComma, ","), elementType))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// type is the Dictionary&lt;,&gt;-compatible type found by GetAssignableGenericType, so
        /// its first generic argument is the key type and its second the value type.
        /// </summary>
        private static bool CheckAppSettingDictionary(string input, Type type)
        {
            Type[] genericArguments = type.GetGenericArguments();
            Type keyType = genericArguments[0];
            Type valueType = genericArguments[1];

            // Commas here have no escape, so every comma starts a new entry; blank entries, such
            // as the one after a trailing comma, are skipped.
            var keyValueSets = input.Split(new[] { ',' });
            foreach (var keyValueSet in keyValueSets)
            {
                if (string.IsNullOrEmpty(keyValueSet.Trim()))
                {
                    continue;
                }

                var keyValuePair = keyValueSet.Split(new[] { '#' });
                // An array value needs the key plus at least one value ("k#1#2" gives three
                // parts). Any other value type needs exactly a key and one value ("k#1"). So "k"
                // alone fails for both, and "k#1#2" fails for a scalar value.
                if (valueType.IsArray ? keyValuePair.Length < 2 : keyValuePair.Length != 2)
                    return false;
                if (!CanConvertAppSettingStringToType(keyValuePair[0], keyType))
                    return false;

                // Every part after the key is checked against the array's element type, or against
                // the value type itself when it is not an array.
                foreach (var value in keyValuePair.Skip(1))
                {
                    var expectedType = valueType.IsArray ? valueType.GetElementType() : valueType;
                    if (!CanConvertAppSettingStringToType(value, expectedType))
                        return false;
                }
            }

            return true;
        }

        private static bool CheckAppSettingTuple(string input, Type type)
        {
            Type[] genericArguments = type.GetGenericArguments();
            // The ";;" escape is applied before the bracket test. Input that is empty after
            // trimming is rejected, unlike lists, where empty input passes.
            string trimmedInput = input.Trim().Replace(";;", EscapedSemiColon);
            if (string.IsNullOrEmpty(trimmedInput) || !trimmedInput.StartsWith("<") || !trimmedInput.EndsWith(">"))
                return false;

            // Strips the outer brackets and requires one item per generic argument; e.g. "<5;abc>"
            // for Tuple<int,string> gives "5" and "abc", checked as int and string.
            var itemsFromInput = trimmedInput.Substring(1, trimmedInput.Length - 2).Split(new[] { ';' });
            if (itemsFromInput.Length != genericArguments.Length)
                return false;

            for (int i = 0; i < genericArguments.Length; i++)
            {
                if (!CanConvertAppSettingStringToType(itemsFromInput[i].Replace(EscapedSemiColon, ";"), genericArguments[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// nonFormatExceptionResult is returned only when type is null; every other outcome comes
        /// from the checks below, where a caught exception is logged and gives false.
        /// </summary>
        public static bool CanConvertAppSettingStringToType(string input, Type type, bool nonFormatExceptionResult = true)
        {
            if (type == null)
                return nonFormatExceptionResult;

            if (type == typeof(Type))
            {
                try
                {
                    // The trimmed name must resolve through Type.GetType; throwOnError makes an
                    // unknown name raise an exception, which is logged and reported as false.
                    return Type.GetType(input.Trim(), throwOnError: true) != null;
                }
                catch (Exception ex)
                {
                    Logger.DebugFormat("Could not convert string: '{0}', to type: '{1}', error: {2}",
                        input, type.FullName, ex.Message);
                    return false;
                }
            }

            // Must stay ahead of the remaining checks, since IsEnumerable also matches generic
            // collections such as List<T>.
            if (IsEnumerable(type))
                return CheckAppSettingEnumerable(input, type);

            if (type.IsArray)
                return CheckAppSettingArray(input, type);

            // Catches any type that GetAssignableGenericType matches to Dictionary<,>; the generic
            // type it returns, not the original type, supplies the key and value types.
            var assignableGenericType = TypeUtility.GetAssignableGenericType(type, typeof(Dictionary<,>));
            if (assignableGenericType != null)
                return CheckAppSettingDictionary(input, assignableGenericType);

            if (IsTuple(type))
                return CheckAppSettingTuple(input, type);

            // Nullable TimeSpan is handled here too, so TimeSpanUtility decides the accepted
            // format rather than TimeSpan's own converter.
            if (type == typeof(TimeSpan) || type == typeof(TimeSpan?))
                return TimeSpanUtility.CanParse(input);

            if (type == typeof(System.Uri))
            {
                try
                {
                    // The single-string Uri constructor throws on relative or malformed text, so
                    // only absolute URIs pass.
                    new Uri(input);
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.DebugFormat("Could not convert string: '{0}', to type: '{1}', error: {2}",
                        input, type.FullName, ex.Message);
                    return false;
                }
            }

            try
            {
                // Fallback for all remaining types: the string passes if the type's converter
                // accepts it under the invariant culture. The converted value is discarded.
                TypeConverter converter = TypeDescriptor.GetConverter(type);
                var tmp = converter.ConvertFromInvariantString(input.Trim());
                return true;
            }
            catch (Exception ex)
            {
                Logger.DebugFormat("Could not convert string: '{0}', to type: '{1}', error: {2}",
                    input, type.FullName, ex.Message);
                return false;
            }
        }
        #endregion

        #region Parse

        /// <summary>
        /// Empty input gives a zero-length array of the element type, rather than an array holding
        /// one empty element.
        /// </summary>
        private static object LoadFromAppSettingArray(string value, Type type, bool trimValue = true)
        {
            Type childType = type.GetElementType();
            if (string.IsNullOrEmpty(value))
                return Array.CreateInstance(childType, 0);

            return LoadFromAppSettingEnumerableHelper(value, childType, trimValue);
        }

        /// <summary>
        /// Empty input gives a new instance from the parameterless constructor. Otherwise the
        /// parsed elements go to the constructor as one typed array, so the collection type needs a
        /// constructor that accepts it, as List&lt;T&gt; has with IEnumerable&lt;T&gt;.
        /// </summary>
        private static object LoadFromAppSettingList(string value, Type type, bool trimValue = true)
        {
            if (string.IsNullOrEmpty(value))
                return Activator.CreateInstance(type);

            Type elementType = type.GenericTypeArguments.FirstOrDefault();

            var array = LoadFromAppSettingEnumerableHelper(value, elementType, trimValue);
            return Activator.CreateInstance(type, array);
        }

        /// <summary>
        /// No outer trim happens here; with trimValue, LoadFromAppSettingValue trims each element,
        /// so "1, 2" loads as 1 and 2. The array length equals the number of pieces, e.g. "a,,b,c"
        /// gives two elements.
        /// </summary>
        private static Array LoadFromAppSettingEnumerableHelper(string value, Type elementType, bool trimValue)
        {
            string[] values = value.Replace(",,", EscapedComma).Split(new[] { ',' });
            Array typedArray = Array.CreateInstance(elementType, values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                object loadedValue = LoadFromAppSettingValue(values[i].Replace(EscapedComma, ","), elementType, trimValue);
                typedArray.SetValue(loadedValue, i);
            }

            return typedArray;
        }

        /// <summary>
        /// Builds a plain Dictionary&lt;K,V&gt; from the matched type's generic arguments. It reads
        /// the same comma and '#' layout as CheckAppSettingDictionary, but a broken entry throws a
        /// localized FormatException instead of giving false.
        /// </summary>
        private static object LoadFromAppSettingDictionary(string value, Type type, bool trimValue = true)
        {
            Type[] genericArguments = type.GetGenericArguments();
            Type keyType = genericArguments[0];
            Type valueType = genericArguments[1];

            Type dictType = typeof(Dictionary<,>).MakeGenericType(keyType, valueType);

            var keyValueSets = value.Split(new[] { ',' });
            var dict = Activator.CreateInstance(dictType) as System.Collections.IDictionary;
            foreach (var keyValueSet in keyValueSets)
            {
                if (string.IsNullOrEmpty(keyValueSet.Trim()))
                {
                    continue;
                }

                var keyValuePair = keyValueSet.Split(new[] { '#' });
                if (valueType.IsArray && keyValuePair.Length < 2)
                {
                    throw new FormatException(_("A key need at least one value, i.e. 'key' must be 'key#value', 'key#value1#value2' or similar"));
                }
                else if (!valueType.IsArray && keyValuePair.Length != 2)
                    throw new FormatException(_("We only accept a key-value pair, i.e. only one 'key#value' combination"));

                object objectValue = null;
                if (valueType.IsArray)
                {
                    // Every part after the key becomes one array element, e.g. "k#1#2" for an
                    // int[] value gives [1, 2].
                    var valueItems = keyValuePair.Skip(1).ToArray();
                    Type valueArrayType = valueType.GetElementType();
                    Array typedArray = Array.CreateInstance(valueArrayType, valueItems.Length);
                    for (int i = 0; i < valueItems.Length; i++)
                    {
                        object loadedValue = LoadFromAppSettingValue(valueItems[i], valueArrayType, trimValue);
                        typedArray.SetValue(loadedValue, i);
                    }

                    objectValue = typedArray;
                }
                else
                    objectValue = LoadFromAppSettingValue(keyValuePair[1], valueType, trimValue);

                // The value is loaded before the key. Dictionary.Add throws on a repeated key, so
                // "a#1,a#2" fails rather than keeping either value.
                object objectKey = LoadFromAppSettingValue(keyValuePair[0], keyType, trimValue);
                dict.Add(objectKey, objectValue);
            }

            return dict;
        }

        private static object LoadFromAppSettingTuple(string value, Type type, bool trimValue = true)
        {
            Type[] genericArguments = type.GetGenericArguments();
            // Brackets are tested on the trimmed input before the ";;" escape is applied; e.g.
            // "<1;;2;x>" for Tuple<string,string> gives "1;2" and "x".
            string trimmedInput = value.Trim();
            if (!trimmedInput.StartsWith("<") || !trimmedInput.EndsWith(">"))
                throw new FormatException(_("Tuples must be surrounded by angle brackets i.e. < .. >"));

            trimmedInput = trimmedInput.Replace(";;", EscapedSemiColon);
            var itemsFromInput = trimmedInput.Substring(1, trimmedInput.Length - 2).Split(new[] { ';' });
            object[] itemsParsed = new object[itemsFromInput.Length];
            for (int i = 0; i < itemsFromInput.Length; i++)
            {
                // Items are matched to generic arguments by position and each is loaded
                // recursively, so a nested list or tuple item uses its own syntax.
                itemsParsed[i] = LoadFromAppSettingValue(itemsFromInput[i].Replace(EscapedSemiColon, ";"), genericArguments[i], trimValue);
            }

            // The tuple is built through the constructor that takes one argument per item, in
            // order.
            return Activator.CreateInstance(type, itemsParsed);
        }

        public static object LoadFromAppSettingValue(string value, Type t, bool trimValue = true, bool defaultOnFailure = false)
        {
            // With defaultOnFailure a value that cannot be read gives the type's default instead of throwing.
            if (defaultOnFailure)
            {
                try { return LoadFromAppSettingValue(value, t, trimValue); }
                catch (Exception) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
            }

            // Null input yields null without any type check; empty input still goes on to the
            // type-specific steps.
            if (value is null)
                return null;

            if (t == typeof(Type))
            {
                if (trimValue)
                    value = value.Trim();
                // Unlike the CanConvert check, a name that does not resolve throws here instead of
                // giving false.
                return Type.GetType(value, throwOnError: true);
            }

            if (IsEnumerable(t))
            {
                return LoadFromAppSettingList(value, t, trimValue);
            }

            if (t.IsArray)
            {
                return LoadFromAppSettingArray(value, t, trimValue);
            }

            var assignableGenericType = TypeUtility.GetAssignableGenericType(t, typeof(Dictionary<,>));
            if (assignableGenericType != null)
                return LoadFromAppSettingDictionary(value, assignableGenericType, trimValue);

            if (IsTuple(t))
            {
                return LoadFromAppSettingTuple(value, t, trimValue);
            }

            if (t == typeof(TimeSpan) || t == typeof(TimeSpan?))
            {
                // TimeSpan text is passed on untrimmed, whatever trimValue says.
                return TimeSpanUtility.Parse(value);
            }

            {
                if (trimValue)
                    value = value.Trim();

                // Uses the same converter and invariant culture as the last step of
                // CanConvertAppSettingStringToType. Conversion errors reach the caller unless
                // defaultOnFailure was set.
                TypeConverter converter = TypeDescriptor.GetConverter(t);
                return converter.ConvertFromInvariantString(value);
            }
        }
        #endregion

        #region Format and pretty-printing

        /// <summary>
        /// Writes entries as "key#value" joined by ", ", e.g. {a:1, b:2} gives "a#1, b#2", the
        /// layout LoadFromAppSettingDictionary reads back when it trims. TrimEnd drops every
        /// trailing comma and space, including any that end the last value.
        /// </summary>
        public static string DefaultDictionaryToString<T, V>(Dictionary<T, V> items)
        {
            var format = "{0}#{1}, ";
            StringBuilder res = new StringBuilder();
            foreach (var item in items)
                res.AppendFormat(format, item.Key, item.Value);

            return res.ToString().TrimEnd(new[] { ',', ' ' });
        }

        /// <summary>
        /// multiple wins over capitalize and gives the plural lower-case form. A type not listed
        /// falls back to its full type name from ToString.
        /// </summary>
        private static string FromSimpleTypeToHumanReadableForm(Type t, bool multiple = false, bool capitalize = true)
        {
            if (t == typeof(string))
                return multiple ? _("strings#type") : capitalize ? _("String#type") : _("string#type");
            if (t == typeof(bool))
                return multiple ? _("booleans#type") : capitalize ? _("Boolean#type") : _("boolean#type");
            if (t == typeof(int) || t == typeof(long) || t == typeof(short))
                return multiple ? _("integers#type") : capitalize ? _("Integer#type") : _("integer#type");
            if (t == typeof(int?) || t == typeof(long?) || t == typeof(short?))
                return multiple ? _("nullable integers#type") : capitalize ? _("Nullable Integer#type") : _("nullable integer#type");
            if (t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort))
                return multiple ? _("unsigned integers#type") : capitalize ? _("Unsigned integer#type") : _("unsigned integer#type");
            if (t == typeof(decimal) || t == typeof(float) || t == typeof(double))
                return multiple ? _("numbers#type") : capitalize ? _("Number#type") : _("number#type");

            return t.ToString();
        }

        /// <summary>
        /// fromArray asks for the plural form and is set when describing the elements of a list or
        /// array; e.g. List&lt;int&gt; gives "Comma separated list of" followed by the plural
        /// integer text.
        /// </summary>
        public static string FromTypeToHumanReadableForm(Type t, bool fromArray = false, bool capitalize = true)
        {
            if (IsEnumerable(t))
                return _("Comma separated list of") + " " + FromTypeToHumanReadableForm(t.GenericTypeArguments.FirstOrDefault(), fromArray: true);

            if (t.IsArray)
                return _("Comma separated list of") + " " + FromTypeToHumanReadableForm(t.GetElementType(), fromArray: true);

            var assignableGenericType = TypeUtility.GetAssignableGenericType(t, typeof(Dictionary<,>));
            if (assignableGenericType != null)
                return FromDictTypeToHumanReadableForm(assignableGenericType);

            if (IsTuple(t))
            {
                var typeArguments = t.GetGenericArguments();
                var format = "<";
                var separator = ">";
                var infix = "; ";
                // Tuple items are described in lower case and joined by SmartJoin, with "<" and
                // ">" passed as bounds and "; " as the separator, echoing the "<a;b>" input
                // syntax.
                var items = typeArguments.Select(childType => FromTypeToHumanReadableForm(childType, capitalize: false)).ToArray();
                var tuple = StringUtility.Utility.SmartJoin(format, separator, infix, items);
                return (fromArray ? _("tuples, each of the form") : _("Tuple of the form")) + " " + tuple;
            }

            if (t == typeof(TimeSpan) || t == typeof(TimeSpan?))
                return _("TimeSpan#type");

            if (t == typeof(System.Uri))
                return _("Uri#type");

            if (t == typeof(Guid))
                return _("Guid#type");
            if (t == typeof(Guid?))
                return _("nullable Guid#type");

            if (t.IsEnum)
                return _("Enum: {0}", t.Name);

            // Catches Nullable<TEnum> and any other single-argument generic over an enum that is
            // not a collection, since collections were handled earlier.
            if (t.IsGenericType && t.GenericTypeArguments.Length == 1 && t.GenericTypeArguments[0].IsEnum)
            {
                return _("Enum: {0}", t.GenericTypeArguments[0].Name);
            }

            return FromSimpleTypeToHumanReadableForm(t, fromArray, capitalize);
        }

        /// <summary>
        /// dictionaryType must carry the key and value types as its first two generic arguments. An
        /// array value is described as a hash-separated list, matching the "key#v1#v2" input form.
        /// </summary>
        public static string FromDictTypeToHumanReadableForm(Type dictionaryType)
        {
            Type[] genericArguments = dictionaryType.GetGenericArguments();
            Type valueType = genericArguments[1];
            if (valueType.IsArray)
            {
                Type childValueType = valueType.GetElementType();
                var valueFormat = _("Hash separated list of {0}", FromTypeToHumanReadableForm(childValueType));
                return _("Comma separated list of key with values: ({0})#({1})", FromTypeToHumanReadableForm(genericArguments[0]), valueFormat);
            }
            return _("Comma separated list of key-value pairs: ({0})#({1})", FromTypeToHumanReadableForm(genericArguments[0]), FromTypeToHumanReadableForm(valueType));
        }

        public static bool IsTuple(Type type)
        {
            if (!type.IsGenericType)
                return false;

            var genericTypeDefinition = type.GetGenericTypeDefinition();

            // Covers Tuple and ValueTuple with one to eight arguments. The && binds only to the
            // last comparison, so an eight-argument ValueTuple counts only when its eighth
            // argument is itself a tuple. An eight-argument Tuple counts as it is.
            return
                genericTypeDefinition == typeof(Tuple<>)
                || genericTypeDefinition == typeof(ValueTuple<>)
                || genericTypeDefinition == typeof(Tuple<,>)
                || genericTypeDefinition == typeof(ValueTuple<,>)
                || genericTypeDefinition == typeof(Tuple<,,>)
                || genericTypeDefinition == typeof(ValueTuple<,,>)
                || genericTypeDefinition == typeof(Tuple<,,,>)
                || genericTypeDefinition == typeof(ValueTuple<,,,>)
                || genericTypeDefinition == typeof(Tuple<,,,,>)
                || genericTypeDefinition == typeof(ValueTuple<,,,,>)
                || genericTypeDefinition == typeof(Tuple<,,,,,>)
                || genericTypeDefinition == typeof(ValueTuple<,,,,,>)
                || genericTypeDefinition == typeof(Tuple<,,,,,,>)
                || genericTypeDefinition == typeof(ValueTuple<,,,,,,>)
                || genericTypeDefinition == typeof(Tuple<,,,,,,,>)
                || genericTypeDefinition == typeof(ValueTuple<,,,,,,,>) && IsTuple(type.GetGenericArguments()[7]);

        }

        /// <summary>
        /// True for a generic type with exactly one type argument whose generic definition
        /// implements non-generic IEnumerable, e.g. List&lt;T&gt; or HashSet&lt;T&gt;. Arrays are
        /// not generic and Dictionary&lt;K,V&gt; has two arguments, so both go to their own
        /// branches.
        /// </summary>
        public static bool IsEnumerable(Type type)
        {
            if (!type.IsGenericType)
                return false;

            var genericTypeDefinition = type.GetGenericTypeDefinition();

            return
                type.GenericTypeArguments.Length == 1
                && typeof(System.Collections.IEnumerable).IsAssignableFrom(genericTypeDefinition);

        }
        #endregion
    }
}
