/*
 * Carries an enum type item's help text title and body for import and export; SetImportValues
 * copies both onto a details object and does nothing when it is null.
 */
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.EnumType
{
    public class EnumTypeDetailsImportExportFormat
    {
        public string HelpTextTitle { get; set; }
        public string HelpText { get; set; }

        public void SetImportValues(EnumTypeItemDetails itemDetails)
        {
            if (itemDetails == null)
                return;

            itemDetails.HelpTextTitle = HelpTextTitle;
            itemDetails.HelpText = HelpText;
        }
    }
}
