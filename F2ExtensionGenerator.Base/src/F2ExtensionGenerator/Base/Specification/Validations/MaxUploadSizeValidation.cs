/*
 * Emits the maximum upload size attribute for document properties and an empty string for other
 * properties. Max is written as an int literal and HideInfo as a lowercase bool literal. When a
 * visible action exists, the If variant names PropertyName_IsVisible as its condition.
 */
using F2ExtensionGenerator.Base.Specification.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    public class MaxUploadSizeValidation : Validation
    {
        public int Max { get; set; }

        public string InfoText { get; set; }

        public bool HideInfo { get; set; }

        public override string CreateMvcAttributes(Property property, List<PageInfo> pages)
        {
            if (property is DocumentProperty)
            {
                var visible = property.Actions.GetVisibleAction();
                // Example: pages 2 and 4 give the suffix , new int[] { 2,4 }, while null pages add
                // nothing.
                var pagesString = pages == null ? "" : ", new int[] { " + string.Join(",", pages.Select(p => p.PageNumber)) + " }";
                if(visible == null)
                    return $"    [PrivaVia.F2.SelfService.Common.Validation.MaxUploadSize({Max},\"{InfoText}\", {HideInfo.ToString().ToLower()}{pagesString})]";
                else
                    return $"    [PrivaVia.F2.SelfService.Common.Validation.MaxUploadSizeIf(\"{property.Name}_IsVisible\", {Max}, \"{InfoText}\", {HideInfo.ToString().ToLower()}{pagesString})]";
            }
            else
                return "";
        }
    }
}
