/*
 * Builds the localized texts for mass operations: the overall result line and the per-item success
 * status. Every text goes through the shared file localizer.
 */
using PrivaVia.Product.F2.Common.MassOperationsStatus;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.MassOperationsStatus
{
    public static class MassOperationHelper
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Gives Ok only when every item succeeded. For example, 10 items with 7 succeeded gives
        /// the failure text with 3 of 10.
        /// </summary>
        public static string GetStatusResult(int itemsCount, int itemsSucceeded) => 
            itemsCount == itemsSucceeded ? _("Ok") : _("Mass operation failed {0} of {1}", itemsCount - itemsSucceeded, itemsCount);

        #region MassOperationItem Statuses

        public static string ItemStatusOk => _("Operation succeed#MassOperations");

        #endregion
    }
}
