/*
 * Checks report results against Excel templates and checks whether the current user holds the
 * AccessToCPort privilege.
 */
using System;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.OpenXML;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using CPort.Domain;
using CPort.ReportData.Validators;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportData.Validators
{
    internal class ReportingValidator : IReportingValidator
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private readonly ICurrentUserService CurrentUserService = ObjectContainer.Instance.Resolve<ICurrentUserService>();

        #region Local settings

        private static string SheetName => CPortDBAppSettings.ExcelMergeDataWorksheetName;

        #endregion

        /// <summary>
        /// Reads the column names from the template's configured data worksheet and requires each
        /// one to match a report header text exactly, while extra report columns are allowed.
        /// Example: sheet columns Name and Hours against headers Name and Dept throw, and the
        /// message lists Name, Hours. The method never returns false; it either returns true or
        /// throws.
        /// </summary>
        public bool ReportDataWorksWithTemplate(ReportDataDTO reportData, byte[] fileBytes)
        {
            var sheetColumns = DependencyContainer.Resolve<IExcelReader>()
                .GetSheetColumns(fileBytes, SheetName);
            var reportColumns = reportData.Columns.Select(column => column.HeaderText).ToList();
            var allDatasetColumnsExists = sheetColumns.All(column => reportColumns.Contains(column));

            if (!allDatasetColumnsExists)
                throw new InvalidOperationException(_("The template has a set of required columns: {0}", string.Join(", ", sheetColumns)));

            return allDatasetColumnsExists;
        }

        public bool UserIsCPortAdmin()
        {
            return CurrentUserService.Context.CurrentUserInfo.HasUserPrivilege(Product.F2.Common.RolePrivilege.PrivilegeTypeType.AccessToCPort);
        }
    }
}
