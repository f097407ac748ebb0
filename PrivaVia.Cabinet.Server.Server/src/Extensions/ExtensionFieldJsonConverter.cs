/*
 * Newtonsoft converter for ExtensionField that round-trips the runtime type of Value through an
 * extra "Type" property. Writing serializes the field and appends the type key found by reverse
 * lookup in TypeMapLookup. Reading maps that key back to a CLR type and converts Value to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility.Values;
using PrivaVia.Product.F2.Common.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrivaVia.Cabinet.Server.Server.Extensions;

public class ExtensionFieldJsonConverter : JsonConverter<ExtensionField>
{
    private const string TypePropertyName = "Type";

    /// <summary>
    /// These are the keys written to and read from the Type property. Lookup is by exact,
    /// case-sensitive key.
    /// </summary>
    private static Dictionary<string, Type> TypeMapLookup = new()
    {
        { "string", typeof(string) },
        { "bool", typeof(bool) },
        { "int", typeof(int) },
        { "double", typeof(double) },
        { "decimal", typeof(decimal) },
        { "long", typeof(long) },
        { "datetime", typeof(DateTime) },
        { "set", typeof(SetValue) }
    };

    /// <summary>
    /// For these types the JSON token is coerced with Convert.ChangeType, since a loaded JSON
    /// number or string would not otherwise come back as this exact type.
    /// </summary>
    static readonly Type[] _explicitTypeLookup = new[]
    {
        typeof(int),
        typeof(long),
        typeof(decimal),
        typeof(double),
        typeof(DateTime),
    };

    public override bool CanRead => true;
    public override bool CanWrite => true;

    public override ExtensionField ReadJson(JsonReader reader, Type objectType, ExtensionField existingValue,
        bool hasExistingValue, JsonSerializer serializer)
    {
        // Non-integer numbers load as decimal rather than double, so a value such as 0.1 reaches
        // ChangeType without binary rounding.
        reader.FloatParseHandling = FloatParseHandling.Decimal;
        JObject obj = JObject.Load(reader);
        var extensionField = new ExtensionField();
        extensionField.Name = (string)obj["Name"];

        var type = (string)obj[TypePropertyName];
        // Without a Type property, only Name is filled and Value stays unset.
        if (string.IsNullOrEmpty(type))
            return extensionField;

        TypeMapLookup.TryGetValue(type, out Type valueType);

        if (valueType.Equals(typeof(SetValue)))
        {
            extensionField.Value = obj["Value"]!.ToObject<SetValue>();
        }
        else if (NeedsExplicitConversion(valueType))
        {
            // Example: Type "int" with Value 5 yields a boxed Int32 5 instead of the Int64 that
            // JSON integers load as.
            extensionField.Value = ConvertValue(obj["Value"], valueType!);
        }
        else
        {
            // The remaining mapped types, string and bool, are read by ordinary deserialization of
            // the whole object.
            return obj.ToObject<ExtensionField>();
        }

        return extensionField;
    }

    public override void WriteJson(JsonWriter writer, ExtensionField? value, JsonSerializer serializer)
    {
        var jObject = JObject.FromObject(value);
        jObject.Add(new JProperty(TypePropertyName, GetTypeAsString(value.Value)));
        jObject.WriteTo(writer);
    }

    private string? GetTypeAsString(object? value)
    {
        if (value is null) return null;
        // This is a reverse lookup on the exact runtime type. An unmapped type such as float gives
        // the default Key, null, so Type is written as null.
        var key = TypeMapLookup.FirstOrDefault(x => x.Value == value.GetType()).Key;
        return key;
    }

    private object? ConvertValue(object value, Type type)
    {
        return Convert.ChangeType(value, type);
    }

    private bool NeedsExplicitConversion(Type type)
    {
        return _explicitTypeLookup.Any(x => x == type);
    }
}
