/*
 * Emits a StringLength or StringLengthIf attribute carrying MinLength and MaxLength for
 * non-document properties. An optional page list can follow the lengths. AllowedForBaseType
 * restricts it to String and Text base types.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    /// <summary>
    /// The lengths are written unchecked, so the spec must keep 0 &lt;= MinLength &lt;= MaxLength.
    /// </summary>
    public class StringLengthValidation : Validation
    {
        /// <summary>
        /// Written verbatim as the first numeric attribute argument.
        /// </summary>
        public int MinLength { get; set; }

        public int MaxLength { get; set; }

        public override string CreateMvcAttributes(Property property, List<PageInfo> pages)
        {
            // Document properties get no length attribute.
            if (!(property is DocumentProperty))
            {
                // Pages 1 and 2 give ", new int[] { 1,2 }". A null list drops the page argument.
                var pageString = pages == null ? "" : ", new int[] { " + string.Join(",", pages.Select(p => p.PageNumber)) + " }";
                var visible = property.Actions.GetVisibleAction();
                // With no visible action, the plain attribute is written. Otherwise the If form
                // ties the length check to the generated "<Name>_IsVisible" flag.
                if (visible == null)
                    return $"[PrivaVia.F2.SelfService.Common.Validation.StringLength({MinLength}, {MaxLength}{pageString})]";
                else
                    return $"[PrivaVia.F2.SelfService.Common.Validation.StringLengthIf(\"{property.Name}_IsVisible\", {MinLength}, {MaxLength}{pageString})]";
            }
            else
                return "";
        }

        /// <summary>
        /// The same String and Text test as in RegularExpressionValidation.
        /// </summary>
        public static bool AllowedForBaseType(ExpressionType type) =>
                  (type.BaseType == ExpressionType.TypeId.String || type.BaseType == ExpressionType.TypeId.Text);
    }
}
