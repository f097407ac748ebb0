/*
 * Emits the file-extensions attribute for document properties and an empty string for any other
 * property. When the property has a visible action, the If variant is used, and it names the
 * generated PropertyName_IsVisible member as its condition.
 */
using F2ExtensionGenerator.Base.Specification.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    class FileExtensionsValidation : Validation
    {
        public string Valid { get; set; }

        public string InfoText { get; set; }

        public bool HideInfo { get; set; }

        public bool IsDefault { get; set; }

        public override string CreateMvcAttributes(Property property, List<PageInfo> pages)
        {
            if (property is DocumentProperty)
            {
                var visible = property.Actions.GetVisibleAction();
                var pagesString = pages == null ? "" : ", new int[] { " + string.Join(",", pages.Select(p => p.PageNumber)) + " }";
                // The isDefault named argument appears only when IsDefault is set. bool.ToString
                // gives True or False, and lowercasing it below turns that into a C# literal.
                var isDefault = IsDefault ? ", isDefault: true" : "";
                if (visible == null)
                    return $"    [PrivaVia.F2.SelfService.Common.Validation.FileExtensions(\"{Valid}\",\"{InfoText}\", {HideInfo.ToString().ToLower()}{pagesString}{isDefault})]";
                else
                    return $"    [PrivaVia.F2.SelfService.Common.Validation.FileExtensionsIf(\"{property.Name}_IsVisible\", \"{Valid}\", \"{InfoText}\", {HideInfo.ToString().ToLower()}{pagesString}{isDefault})]";
            }
            else
                return "";
        }
    }
}
