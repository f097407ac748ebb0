/*
 * Attributes that limit uploaded file extensions per page. The one-argument IsValid always passes;
 * the real test is the page-aware overload, and FormatErrorMessage builds its localized message.
 * The If variant adds only the name of a property it depends on.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using PrivaVia.Utility;


namespace PrivaVia.F2.SelfService.Common.Validation
{
    public class FileExtensionsAttribute : ValidationAttribute
    {
        private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        public int[] Pages { get; set; }
        public string ValidExtensions { get; set; }
        public string InfoText { get; set; }
        public bool HideInfo { get; set; }
        public bool IsDefault { get; set; }

        /// <summary>
        /// The base receives File as its error message.
        /// </summary>
        public FileExtensionsAttribute(string validExtensions, string infoText, bool hideInfo, int[] pages = null, bool isDefault = false) : base("File")
        {
            ValidExtensions = validExtensions;
            InfoText = infoText;
            HideInfo = hideInfo;
            Pages = pages;
            IsDefault = isDefault;
        }

        public string FormatErrorMessage(string propertyName, string fileName)
        {
            // IsDefault picks a message that leaves out the extension list.
            if (IsDefault)
                return _("The document '{0}' in field '{1}' is not allowed. The filtype is not supported.", fileName, propertyName);
            else
                return _("The document '{0}' in field '{1}' is not allowed. Only the following extensions are accepted: {2}.", fileName, propertyName, ValidExtensions);
        }

        public bool IsValid(object value, int currentPage)
        {
            if (Pages == null || Pages.Contains(currentPage))
                return ValidExtensions.Replace(" ", "").ToLower().Split(',').Contains(value.ToString().ToLower());
            else
                return true;
        }

        public override bool IsValid(object value)
        {
            return true;
        }
    }

    public class FileExtensionsIfAttribute : FileExtensionsAttribute
    {
        public string DependsOn { get; set; }
        public FileExtensionsIfAttribute(string dependsOn, string validExtensions, string infoText, bool hideInfo, int[] pages = null, bool isDefault = false) : base(validExtensions, infoText, hideInfo, pages, isDefault)
        {
            DependsOn = dependsOn;
        }
    }
}
