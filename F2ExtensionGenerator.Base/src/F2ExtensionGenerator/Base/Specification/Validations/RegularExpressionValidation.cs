/*
 * Builds the text of a RegularExpression or RegularExpressionIf validation attribute for generated
 * C# code from a spec pattern and message. The result can add an optional page list.
 * AllowedForBaseType limits its use to String and Text base types.
 */
using F2ExtensionGenerator.Base.Specification.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    public class RegularExpressionValidation : Validation
    {
        /// <summary>
        /// Written as the first string argument of the attribute.
        /// </summary>
        public string Pattern { get; set; }

        /// <summary>
        /// Written as the second string argument, after the pattern.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The pattern and message are escaped because they appear in generated string literals.
        /// Document properties get no attribute.
        /// </summary>
        public override string CreateMvcAttributes(Property property, List<PageInfo> pages)
        {
            // Pages 3 and 5 give ", new int[] { 3,5 }", with no space after the comma. A null list
            // leaves out the page argument entirely.
            var pageString = pages == null ? "" : ", new int[] { " + string.Join(",", pages.Select(p => p.PageNumber)) + " }";
            if (!(property is DocumentProperty))
            {
                var visible = property.Actions.GetVisibleAction();
                // With no visible action, the plain attribute is written. Otherwise the If form
                // names the generated "<Name>_IsVisible" flag, so the check depends on that flag.
                if (visible == null)
                    return $"[PrivaVia.F2.SelfService.Common.Validation.RegularExpression(\"{PrivaVia.StringUtility.Utility.EscapeForCSharpString(Pattern)}\", \"{PrivaVia.StringUtility.Utility.EscapeForCSharpString(Message)}\"{pageString})]";
                else
                    return $"[PrivaVia.F2.SelfService.Common.Validation.RegularExpressionIf(\"{property.Name}_IsVisible\", \"{PrivaVia.StringUtility.Utility.EscapeForCSharpString(Pattern)}\", \"{PrivaVia.StringUtility.Utility.EscapeForCSharpString(Message)}\"{pageString})]";
            }
            else
                return "";
        }

        /// <summary>
        /// Only plain strings and user-name strings take a pattern.
        /// </summary>
        public static bool AllowedForBaseType(PrivaVia.F2.UIRules.Utility.Types.ExpressionType type) =>
    (type.BaseType == PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId.String || type.BaseType == PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId.Text);
    }
}
