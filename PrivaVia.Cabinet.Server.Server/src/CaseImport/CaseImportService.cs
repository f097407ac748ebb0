/*
 * Starts a case import from an uploaded case export identification file. ImportCases checks its
 * arguments, the license and the user's privilege, logs the configured transport folder, then
 * parses the file as XML. Unless the request is confirmed, it stops by throwing a confirmation
 * exception that summarizes the file's cases. A confirmed request becomes an ImportCasesCommand
 * sent synchronously on the Rebus bus.
 */
using System.Text;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.CaseExport;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.ErrorHandling;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using log4net;
using Rebus.Bus;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.CaseImport
{
    public class CaseImportService
    {
        private readonly IBus bus;
        private readonly Product.F2.Common.EsdhUserInfo currentUser;
        private readonly RolePrivilegeHandler privilegeHandler;
        private readonly LicenseService licenseService;

        private static readonly ILog logger = log4net.LogManager.GetLogger(typeof(CaseImportService));
        /// <summary>
        /// Localizes each user-facing format string through the default file localizer before its
        /// arguments are filled in.
        /// </summary>
        private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        /// <summary>
        /// The bus and the current user are resolved from the container once, so the service acts
        /// for the user who was current at construction.
        /// </summary>
        public CaseImportService()
        {
            bus = ObjectContainer.PrivaViaInstance.Resolve<IBus>();
            currentUser = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            privilegeHandler = new RolePrivilegeHandler(currentUser);
            licenseService = new LicenseService();
        }
        
        /// <summary>
        /// The checks run in this order and each throws on failure, so nothing is parsed or sent
        /// for an unlicensed or unprivileged user.
        /// </summary>
        public void ImportCases(ImportCasesArgs args)
        {
            Condition.Requires(args).IsNotNull();
            Condition.Requires(args.CaseExportIdContent).IsNotNull();

            CheckLicense();
            CheckUserHasPrivilege();
            ValidateConfigSettings();

            logger.Info("Importing cases");

            StartImportCases(args);
        }

        private void StartImportCases(ImportCasesArgs args)
        {
            CaseExportId caseExportId = ReadCaseExportId(args.CaseExportIdContent);

            // Without confirmation the method ends here by throwing, and no command is sent.
            if (!args.Confirmed)
                ThrowUserConfirmationException(caseExportId);

            // The hash is taken over the raw uploaded bytes, not over the parsed object.
            ImportCasesCommand command = new ImportCasesCommand
            {
                ImportFileId = caseExportId.Id,
                ExportIdHash = MD5.CalculateByteArrayHash(args.CaseExportIdContent),
                ImportUserStaffId = currentUser.StaffId,
                ImportUserOrganizationId = currentUser.OrganizationId.Value
            };

            bus.Advanced.SyncBus.Send(command);
        }

        private static void ThrowUserConfirmationException(CaseExportId caseExportId)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(_("You are about to start importing cases from a case export file."));

            // A single case gets a singular message. Otherwise the count is shown with at most
            // five case numbers: 8 cases list the first 5 and add the remaining-cases note, while
            // an empty list shows a count of 0 and no numbers.
            if (caseExportId.Cases.Count == 1)
            {
                sb.AppendLine(_("The file contains one case:"));
                sb.AppendLine(caseExportId.Cases.First());
            }
            else
            {
                sb.AppendLine(_("The file contains {0} cases:", caseExportId.Cases.Count));

                var firstCases = caseExportId.Cases.Take(5);
                foreach (string caseNumber in firstCases)
                    sb.AppendLine(caseNumber);

                if (caseExportId.Cases.Count > 5)
                    sb.AppendLine(_("(remaining cases not shown)"));
            }

            sb.AppendLine(_("Do you want to start the import?"));
            throw new UserConfirmationException(sb.ToString(), _("Start case import"));
        }

        /// <summary>
        /// Deserializes the bytes as a CaseExportId XML document; malformed content makes
        /// Deserialize throw.
        /// </summary>
        private CaseExportId ReadCaseExportId(byte[] content)
        {
            using (MemoryStream ms = new MemoryStream(content))
            {
                using (StreamReader streamReader = new StreamReader(ms))
                {
                    XmlSerializer serializer = XmlSerializerSingleton.GetOrInstantiateXmlSerializer(typeof(CaseExportId), null);
                    return (CaseExportId)serializer.Deserialize(streamReader);
                }
            }
        }

        private void CheckLicense()
        {
            if (!licenseService.LicenseInformation.CaseImportLicensed)
                throw new ApplicationException("No F2 license for case import.");
        }

        private void CheckUserHasPrivilege()
        {
            PrivilegeTypeType privilege = PrivilegeTypeType.CanImportCases;
            // The thrown exception carries the missing privilege and a localized message naming
            // the user.
            if (!privilegeHandler.HasUserPrivilege(privilege))
            {
                string message = _("The user {0} is not allowed to import cases. Importing cases requires the privilege '{1}'.", 
                    currentUser.Username, privilege);
                throw new MissingPrivilegeException(message, false, true, privilege);
            }
        }

        private void ValidateConfigSettings()
        {
            // Only writes the configured transport folder to the debug log.
            logger.Debug($"Transferfolder: {(string)CaseExportImportAppSettings.CaseExportTransportFolder}");
        }
    }

    /// <summary>
    /// Message sent on the bus that identifies the export file, its content hash and the importing
    /// user and organization.
    /// </summary>
    public class ImportCasesCommand
    {
        public string ImportFileId { get; set; }
        public string ExportIdHash { get; set; }
        public int ImportUserStaffId { get; set; }
        public int ImportUserOrganizationId { get; set; }

        /// <summary>
        /// Gives the full type name with the file id and staff id, e.g. "...ImportCasesCommand
        /// FileId=x, StaffId=7"; the hash and organization are left out.
        /// </summary>
        public override string ToString()
        {
            return GetType() + $" FileId={ImportFileId}, StaffId={ImportUserStaffId}";
        }
    }
}
