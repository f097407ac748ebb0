/*
 * Same submission data as UpdateF2CaseWithSubmissionDataCommand, minus its CaseUrl and
 * HasUpdatedCaseFirstTime members: case id, title, classification codes, task-guide key, field
 * data, deadline, case-worker contact, case status and land parcels.
 */
using PrivaVia.F2.BOMConnector.Messages.Data;
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class UpdateF2CaseWithSubmissionDataRedirect
    {
        public Guid SagId { get; set; }
        public string CaseTitle { get; set; }

        public string JournalPlan { get; set; }
        public string ActionCode { get; set; }
        public string DisposalCode { get; set; }

        public string TaskGuideKey { get; set; }
        /// <summary>
        /// List of pairs, so keys may repeat and order is kept.
        /// </summary>
        public List<KeyValuePair<string, string>> FieldData { get; set; }

        public DateTime? Deadline { get; set; }
        public string CaseWorkerName { get; set; }
        public string CaseWorkerEMail { get; set; }
        public string CaseWorkerPhoneNumber { get; set; }

        public BOMCaseStatus CaseStatus { get; set; }

        public BOMMATRLandParcelIdentificationStructure[] LandParcels { get; set; }
    }
}
