/*
 * Generates C# source text for a read-only string property named after a source property with a
 * "_Display" suffix and marked JsonIgnore. Its getter turns the value into display text according
 * to the property's expression type. CreateDisplayProperty builds the declaration and asks
 * CreateDisplayGetterExpression for the getter body. That method picks a formatting expression per
 * base type and, except for bool and the empty default, wraps it in a null check so a null value
 * shows as an empty string. The emitted code expects _, UIDataFormats and ModelLocalizationUtility
 * to be in scope where it compiles.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using System;
using System.ComponentModel;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification
{
    public class CSharpDisplayProperty
    {
        public String Name { get; private set; }
        public ExpressionType Type { get; private set; }

        public CSharpDisplayProperty(String name, ExpressionType type)
        {
            this.Name = name;
            this.Type = type;
        }

        public string CreateDisplayProperty(string extensionName)
        {
            // For Name "Age" this declares Age_Display, whose getter returns the expression chosen
            // below.
            return "\r\n    [JsonIgnore]\r\n    public string " + Name + "_Display { get { return " + CreateDisplayGetterExpression(extensionName) + "; } }";
        }

        private string CreateDisplayGetterExpression(string extensionName)
        {
            switch (Type.BaseType)
            {
                // Not null-checked: true shows the localized "yes" text, false an empty string.
                case ExpressionType.TypeId.Bool: return Name + " ? _( \"yes#display-field\") : \"\";";
                // Uses M/d/yyyy when looking up "DefaultDateFormatCSharp" returns that key text
                // unchanged, otherwise the looked-up format.
                case ExpressionType.TypeId.Date: return WrapDisplayGetterExpressionInNullCheck(Name + ".Value.ToString(_(\"DefaultDateFormatCSharp\") == \"DefaultDateFormatCSharp\" ? \"M/d/yyyy\" : _(\"DefaultDateFormatCSharp\"))");
                case ExpressionType.TypeId.Text:
                case ExpressionType.TypeId.String:
                    return WrapDisplayGetterExpressionInNullCheck(Name + ".ToString()");
                case ExpressionType.TypeId.Integer: return WrapDisplayGetterExpressionInNullCheck(Name + ".Value.ToString(UIDataFormats.IntFormat.FormatString)");
                case ExpressionType.TypeId.Decimal: return WrapDisplayGetterExpressionInNullCheck(Name + ".Value.ToString(UIDataFormats.DecimalFormat.FormatString)");
                case ExpressionType.TypeId.Double: return WrapDisplayGetterExpressionInNullCheck(Name + ".Value.ToString(UIDataFormats.DoubleFormat.FormatString)");
                case ExpressionType.TypeId.Set:
                    string setTypeName = ((Specification.Types.SetType)Type).Enumeration.Name;
                    // Lists, one per line, the localized display names of every bool property of
                    // the set object whose value is true, keyed by the enumeration name and
                    // property name.
                    return WrapDisplayGetterExpressionInNullCheck("string.Join(\"\\n\", " + Name + ".GetType().GetProperties().Where(p => p.PropertyType == typeof(bool) && p.GetValue(" + Name + ").Equals(true)).Select(p => ModelLocalizationUtility.LocalizedEnumDisplayName(p.GetCustomAttribute<DisplayNameAttribute>().DisplayName, \"" + extensionName + "\", \"" + setTypeName + "\", p.Name)))");
                case ExpressionType.TypeId.Enumeration:
                    string enumTypeName = ((Specification.Types.EnumerationType)Type).Name;
                    // Finds the enum member for the current value by reflection and localizes its
                    // Description text, passing the member name as key.
                    return WrapDisplayGetterExpressionInNullCheck("ModelLocalizationUtility.LocalizedEnumDisplayName(" + Name + ".GetType().GetMember(" + Name + ".ToString())[0].GetCustomAttribute<DescriptionAttribute>().Description, \"" + extensionName + "\", \"" + enumTypeName + "\", " + Name + ".GetType().GetMember(" + Name + ".ToString())[0].Name)");
                // The other types (e-mail, phone number, list, document, ...) have no display form
                // and always render empty.
                default: return "string.Empty";
            }
        }

        private string WrapDisplayGetterExpressionInNullCheck(string isNotNullExpression)
        {
            // Example: Name "Count" and "Count.Value.ToString(f)" give "Count != null ?
            // (Count.Value.ToString(f)) : string.Empty".
            return Name + " != null ? (" + isNotNullExpression + ") : string.Empty";
        }
    }
}
