/*
 * Describes a task guide for search, with its process step type; ToString turns the key into
 * display text.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class TaskGuideSearchInfo
    {
	    #region Localization helpers

	    private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

	    #endregion

        public string Title { get; set; }
        public string TaskGuideKey { get; set; }
        public string ProcessStepEnumTypeId { get; set; }
        public string ProcessStepEnumTypeTitle { get; set; }

        /// <summary>
        /// An empty key gives an empty string, a key equal to the localized "Undefined" gives that
        /// localized text, and any other key gives Title.
        /// </summary>
        public override string ToString()
        {
			if (TaskGuideKey == "")
				return "";
	    	if (TaskGuideKey == _("Undefined"))
			    return _("Undefined");
            return Title;
        }
    }
}
