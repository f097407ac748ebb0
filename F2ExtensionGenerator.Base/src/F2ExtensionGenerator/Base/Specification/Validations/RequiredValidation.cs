/*
 * Builds the required-attribute text for a property, splitting the given pages into those where
 * the property is a nested global property and the rest. Nested pages produce a NestedRequired
 * attribute that carries page numbers and parent property names. The other pages, or the absence
 * of any nested pages, produce a Required attribute. Both attributes use the If form when the
 * property has a required or visible action.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    public class RequiredValidation : Validation
    {
        public override string CreateMvcAttributes(Property property, List<PageInfo> pages)
        {
            SetVisibleAction visibleAction = property.Actions.GetVisibleAction();
            SetRequiredAction requiredAction = property.Actions.GetRequiredAction();
            List<string> conditionProps = new List<string>();
            if (requiredAction != null)
                conditionProps.Add(property.Name + "_IsRequired");
            if (visibleAction != null)
                conditionProps.Add(property.Name + "_IsVisible");

            string requiredName = property is DocumentProperty ? "Document" : string.Empty;
            // With both actions the prefix is If(new string[] {"X_IsRequired", "X_IsVisible"}, and
            // with neither it is just an opening parenthesis.
            string requiredIf = conditionProps.Count > 0 ? "If(new string[] {\"" + string.Join("\", \"", conditionProps) + "\"}, " : "(";
            string attributeString = string.Empty;
            var nestedRequiredPages = pages?.Where(p => p.IsNestedGlobalProperty);
            bool hasNestedRequiredPages = nestedRequiredPages != null && nestedRequiredPages.Any();
            var normalRequiredPages = pages?.Where(p => !p.IsNestedGlobalProperty);
            bool hasNormalRequiredPages = normalRequiredPages != null && normalRequiredPages.Any();

            if (hasNestedRequiredPages)
            {
                var pagesStrings = $"new int[] {{ {string.Join(", ", nestedRequiredPages.Select(p => p.PageNumber))} }}";
                var parentStrings = $"new string[] {{ \"{string.Join("\", \"", nestedRequiredPages.Select(p => p.ParentPropertyName))}\" }}";
                attributeString += $"[PrivaVia.F2.SelfService.Common.Validation.NestedRequired{requiredIf}{pagesStrings}, {parentStrings})]";
            }

            if ((!hasNestedRequiredPages) || hasNormalRequiredPages)
            {
                // Null pages give the literal null. Example: property X with a visible action and
                // pages 3 (nested, parent A) and 5 gives NestedRequiredIf(..., new int[] { 3 },
                // new string[] { "A" }). That is followed, on its own indented line, by
                // RequiredIf(new string[] {"X_IsVisible"}, new int[] { 5 }).
                var normalPagesString = pages == null ? "null" : $"new int[] {{ {string.Join(", ", normalRequiredPages.Select(p => p.PageNumber))} }}";
                attributeString += $"{(attributeString != null ? Environment.NewLine + "    " : "")}[PrivaVia.F2.SelfService.Common.Validation.Required{requiredName}{requiredIf}{normalPagesString})]";
            }
            
            return attributeString;
        }

        /// <summary>
        /// Bool and set properties never take a required check.
        /// </summary>
        public static bool AllowedForBaseType(ExpressionType type) =>
          type.BaseType != ExpressionType.TypeId.Bool && type.BaseType != ExpressionType.TypeId.Set;
    }
}
