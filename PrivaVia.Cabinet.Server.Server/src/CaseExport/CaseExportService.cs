/*
 * Validates and starts a case export. ExportCases checks the arguments, the case-export license,
 * the user's CanExportCases privilege and the configured size limits, then sends an
 * ExportCasesCommand on the Rebus bus, so whoever handles that command does the export itself. The
 * size checks query the database once per case for its dossier count, document count and content
 * size, sum these over all cases and compare the sums with limits in CaseExportImportAppSettings.
 * A limit of zero or less turns its check off. The bus, the user, the privilege handler and the
 * license service are captured once in the constructor and shared by every call on the instance.
 */
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.DBAppSettings;
using PrivaVia.ErrorHandling;
using PrivaVia.OpenID;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.License;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using log4net;
using OutputManager.Server;
using Rebus.Bus;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.License;

namespace PrivaVia.Cabinet.Server.Server.CaseExport
{
    public class CaseExportService
    {
        private readonly IBus bus;
        private EsdhUserInfo currentUser;
        private RolePrivilegeHandler privilegeHandler;
        private LicenseService licenseService;
        private static readonly ILog logger = LogManager.GetLogger(typeof(CaseExportService));
        /// <summary>
        /// A localizing format delegate; the message templates passed to it use {0}-style
        /// placeholders.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public CaseExportService()
        {
            bus = ObjectContainer.PrivaViaInstance.Resolve<IBus>();
            // The user is taken from the current context at construction, so the instance keeps
            // acting for that user for as long as it lives.
            currentUser = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            privilegeHandler = new RolePrivilegeHandler(currentUser);

            licenseService = new LicenseService();
        }

        /// <summary>
        /// Initiates an asynchronous export of one or more cases
        /// </summary>
        public void ExportCases(ExportCasesArgs args)
        {
            // An empty CaseNodeIds list passes these checks. Every sum is then zero, and a command
            // with no ids is still sent.
            Condition.Requires(args).IsNotNull();
            Condition.Requires(args.CaseNodeIds).IsNotNull();

            // The license and privilege checks run first, before ValidateExportSize runs its
            // database queries, one per case.
            CheckLicense();

            CheckUserHasPrivilege();
            ValidateExportSize(args);

            // This only logs the transfer folder at debug level and throws nothing.
            ValidateConfigSettings();

            var cmd = new ExportCasesCommand
            {
                CaseNodeIds = args.CaseNodeIds,
                ExportUserStaffId = this.currentUser.StaffId,
                ExportUserOrganizationId = currentUser.OrganizationId.Value
            };

            // The synchronous bus sends the command at once, and this method returns without
            // waiting for the export to run.
            bus.Advanced.SyncBus.Send(cmd);
        }

        private void CheckLicense()
        {
            if (!licenseService.LicenseInformation.CaseExportLicensed)
                throw new ApplicationException("No F2 license for case export.");
        }

        /// <summary>
        /// Holds one case's totals from GetCaseStat. All three values stay zero when the query
        /// returns no row.
        /// </summary>
        private class CaseExportStat
        {
            public int DossierCount { get; set; }
            public int DocumentCount { get; set; }
            public long DocumentsContentSize { get; set; }
        }

        private void CheckUserHasPrivilege()
        {
            PrivilegeTypeType privilege = PrivilegeTypeType.CanExportCases;
            if (!privilegeHandler.HasUserPrivilege(privilege))
            {
                string message = _("The user {0} is not allowed to export cases. Exporting cases requires the privilege '{1}'.", currentUser.Username, privilege);
                throw new MissingPrivilegeException(message, false, true, privilege);
            }
        }

        /// <summary>
        /// The query starts at the case and goes to its non-deleted dossier nodes whose f2dossier
        /// is the active version. From each dossier it takes the documents directly under it plus
        /// the documents one level below its child nodes. CROSS APPLY drops dossiers with no such
        /// documents, so those dossiers are missing from DossierCount as well. A case with no
        /// documents at all yields no row. Documents over the per-document limit still count in
        /// DocumentCount but add 0 to DocumentsContentSize.
        /// </summary>
        private CaseExportStat GetCaseStat(long caseNodeId)
        {
            DBHandler dbHandler = new DBHandler();

            string query = @"
        select count(*) DocumentCount, 
               sum(case when @MaximumDocumentSize > 0 and contentSize > @MaximumDocumentSize then 0 else contentsize end) DocumentsContentSize, 
               count(distinct f2dossier.nodeid) DossierCount
          from f2case
          join node dossiernode on dossiernode.parentid = f2case.nodeid and dossiernode.deleted is null
          join f2dossier on f2dossier.nodeId = dossiernode.id and ActiveVersion = 1
         cross apply
         (
           select Documents.* 
             from node docNode
             join Documents on documents.nodeid = docNode.id and active = 1
            where docnode.parentid = dossierNode.id and dossierNode.deleted is null
           union all
          select Documents.*
            from node AttachedDossierNode
            join node docNode on docNode.parentId = AttachedDossierNode.id and docNode.Deleted is NULL
            join Documents on documents.nodeid = docNode.id and active = 1 and documents.deleted is null
           where AttachedDossierNode.parentid = dossierNode.id and AttachedDossierNode.deleted is null
         ) doc
         where F2Case.Nodeid = @CaseNodeId
         group by f2case.nodeid";
            var command = dbHandler.BuildCommand(query);
            command.Parameters.Add("@CaseNodeId", SqlDbType.BigInt, 8).Value = caseNodeId;
            // Megabytes become bytes in decimal units: a limit of 50 becomes 50,000,000. With a
            // value of 0 or less, the SQL check "@MaximumDocumentSize > 0" turns the exclusion
            // off.
            command.Parameters.Add("@MaximumDocumentSize", SqlDbType.BigInt, 8).Value = CaseExportImportAppSettings.MaximumDocumentSizeInMB.Value * 1000000;

            var dataSet = dbHandler.SqlQuery(command);
            var result = new CaseExportStat();
            if (dataSet.Tables[0].Rows.Count > 0)
            {
                var row = dataSet.Tables[0].Rows[0];

                // count(*) comes back from SQL Server as int, which makes this unboxing cast
                // match.
                result.DocumentCount = (int)row["DocumentCount"];
                result.DossierCount = (int)row["DossierCount"];
                result.DocumentsContentSize = (long)row["DocumentsContentSize"];
            }

            return result;
        }

        private void ValidateExportSize(ExportCasesArgs args)
        {
            var caseNodeIds = args.CaseNodeIds;

            ValidateNumberOfCases(caseNodeIds);
            // ValidateNumberOfCases runs before this line, so the number of per-case queries is
            // capped before any of them runs.
            var caseExportStats = caseNodeIds.Select(caseNodeId => GetCaseStat(caseNodeId)).ToList();

            ValidateNumberOfDossiers(caseExportStats);
            ValidateNumberOfDocuments(caseExportStats);
            ValidateTotalDocumentSize(caseExportStats);
        }

        /// <summary>
        /// Uses the same rule as the SQL in GetCaseStat: a limit of zero or less disables the
        /// check, and only sizes strictly greater than the limit count. With a 2 MB limit,
        /// 2,500,000 bytes is 2.5 MB and too large, and 2,000,000 bytes is not.
        /// </summary>
        public static bool DocumentTooLarge(long documentSize)
        {
            return CaseExportImportAppSettings.MaximumDocumentSizeInMB.Value > 0 &&
                documentSize / 1000000.0 > CaseExportImportAppSettings.MaximumDocumentSizeInMB.Value;
        }

        private static void ValidateNumberOfCases(List<long> caseNodeIds)
        {
            // A limit of zero or less means no limit on the number of cases.
            if (CaseExportImportAppSettings.MaximumNumberOfCasesInExport.Value <= 0) return;

            if (caseNodeIds.Count > CaseExportImportAppSettings.MaximumNumberOfCasesInExport.Value)
            {
                throw new ValidationException(
                    _("You have selected {0} cases - the case export is limited to {1} cases. Please select fewer cases and try again.", caseNodeIds.Count,
                        CaseExportImportAppSettings.MaximumNumberOfCasesInExport));
            }
        }

        private static void ValidateNumberOfDossiers(List<CaseExportStat> caseExportStats)
        {
            if (CaseExportImportAppSettings.MaximumNumberOfDossiersInExport.Value <= 0) return;

            // The dossier counts are summed over all selected cases and compared strictly. With a
            // limit of 100, three cases with 40, 40 and 20 dossiers pass at exactly 100, and 101
            // would fail.
            if (caseExportStats.Sum(s => s.DossierCount) > CaseExportImportAppSettings.MaximumNumberOfDossiersInExport.Value)
            {
                throw new ValidationException(
                    _("The cases you have selected includes over {0} dossiers - the case export is limited to {0} dossiers. Please select fewer cases and try again.",
                        CaseExportImportAppSettings.MaximumNumberOfDossiersInExport));
            }
        }

        private static void ValidateNumberOfDocuments(List<CaseExportStat> caseExportStats)
        {
            if (CaseExportImportAppSettings.MaximumNumberOfDocumentsInExport.Value <= 0) return;

            if (caseExportStats.Sum(s => s.DocumentCount) > CaseExportImportAppSettings.MaximumNumberOfDocumentsInExport.Value)
            {
                throw new ValidationException(
                    _("The cases you have selected includes over {0} documents - the case export is limited to {0} documents. Please select fewer cases and try again.",
                        CaseExportImportAppSettings.MaximumNumberOfDocumentsInExport));
            }
        }

        private static void ValidateTotalDocumentSize(List<CaseExportStat> caseExportStats)
        {
            if (CaseExportImportAppSettings.MaximumExportSizeInMB.Value <= 0) return;

            // The byte sum is divided by 1,000,000.0 in floating point. For example, 1,500,000,000
            // bytes is 1500 MB, which fails a 1000 MB limit. Documents over the per-document limit
            // were already counted as 0 by the SQL.
            if (caseExportStats.Sum(s => s.DocumentsContentSize) / 1000000.0 > CaseExportImportAppSettings.MaximumExportSizeInMB.Value)
            {
                throw new ValidationException(
                    _("The cases you have selected includes documents with a total size larger than {0} MB - the case export is limited to {0} MB. Please select fewer cases and try again.",
                        CaseExportImportAppSettings.MaximumExportSizeInMB));
            }
        }

        private void ValidateConfigSettings()
        {
            logger.Debug("Transferfolder: " + CaseExportImportAppSettings.CaseExportTransportFolder.Value);
        }
    }
}
