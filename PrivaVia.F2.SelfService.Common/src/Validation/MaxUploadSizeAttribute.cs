/*
 * Attributes that cap an uploaded file's size per page; the one-argument IsValid always passes, so
 * the limit applies through the page-aware overload. The If variant adds the name of a property it
 * depends on and takes the limit as int.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
    public class MaxUploadSizeAttribute : ValidationAttribute
    {
        private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
        public int[] Pages { get; set; }
        public long Max { get; set; }
        public string InfoText { get; set; }
        public bool HideInfo { get; set; }

        public MaxUploadSizeAttribute(long max, string infoText, bool hideInfo, int[] pages = null) : base("File upload size exceeded")
        {
            Max = max;
            InfoText = infoText;
            HideInfo = hideInfo;
            Pages = pages;
        }

        public string FormatErrorMessage(string propertyName, string fileName)
        {
            // The message shows Max as stored, with no unit conversion.
            return _("The document '{0}' in field '{1}' is too large. The maximum allowed size for this field is {2} KB.", fileName, propertyName, Max);
        }

        public bool IsValid(long fileSize, int currentPage)
        {
            if (Pages == null || Pages.Contains(currentPage))
                return fileSize <= Max;
            else
                return true;
        }

        public override bool IsValid(object value)
        {
            return true;
        }
    }

    public class MaxUploadSizeIfAttribute : MaxUploadSizeAttribute
    {
        public string DependsOn { get; set; }
        public MaxUploadSizeIfAttribute(string dependsOn, int max, string infoText, bool hideInfo, int[] pages = null) : base(max, infoText, hideInfo, pages)
        {
            DependsOn = dependsOn;
        }
    }
}
