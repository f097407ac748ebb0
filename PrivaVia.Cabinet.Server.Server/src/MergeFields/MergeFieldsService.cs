/*
 * Builds the merge-field list for one of two template kinds, choosing by the runtime type of the
 * arguments. Document templates read the dossier and extract its merge data without document data.
 * Approval-process PDF templates load the process tree, read its dossier, then take the process's
 * own merge data. Each path then feeds its data to its matching DTO factory.
 */
using System;
using System.Collections;
using PrivaVia.Log;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.Product.F2.Common.MergeFields;
using PrivaVia.Product.F2.Common.MergeFields.Args;
using PrivaVia.Linq;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.MergeFields
{
    public class MergeFieldsService
    {
        static readonly ILog Logger = LogManager.GetLogger(typeof(MergeFieldsService));

        /// <summary>
        /// Only the two argument types below are supported; any other subtype raises
        /// ArgumentException.
        /// </summary>
        public static MergeFieldsDTO GetMergeFields(GetMergeFieldsArgsBase args)
        {
            switch (args)
            {
                case GetMergeFieldsForDocumentTemplateArgs a:
                    return GetMergeFields(a);
                case GetMergeFieldsForApprovalProcessPDFTemplateArgs a:
                    return GetMergeFields(a);
                default:
                    throw new ArgumentException($"Unknown argument type '{args.GetType()}'");
            }
        }

        public static MergeFieldsDTO GetMergeFields(GetMergeFieldsForDocumentTemplateArgs args)
        {
            Logger.Info($"Getting mergefields for DossierNodeId={args.DossierNodeId} for document templates");

            F2Dossier dossier = new F2DossierHandler().ProtectedRead(args.DossierNodeId);

            // Document merge data is deliberately left out of the extraction.
            Hashtable mergeData = new DossierMergeDataExtractor().ExtractMergeData(dossier,
                includeDocumentsMergeData: false);

            return new DocumentTemplatesMergeFieldsDTOFactory().Create(mergeData);
        }

        public static MergeFieldsDTO GetMergeFields(GetMergeFieldsForApprovalProcessPDFTemplateArgs args)
        {
            Logger.Info($"Getting mergefields for ApprovalProcessId={args.ApprovalProcessId} for approval process PDF templates");

            var service = new ApprovalProcessService();

            ApprovalProcess.ApprovalProcess process = service.GetApprovalProcessRecursive(args.ApprovalProcessId);
            Logger.Debug($"ApprovalProcess.DossierNodeId={process.DossierNodeId}");

            // The returned dossier is not used; the read happens before merge data is gathered, so
            // anything it enforces or throws stops the request first.
            new F2DossierHandler().ProtectedRead(process.DossierNodeId);

            var mergeData = service.GetApprovalProcessMergeData(process);

            return new SystemTemplateMergeFieldsDTOFactory().Create(mergeData);
        }
    }
}
