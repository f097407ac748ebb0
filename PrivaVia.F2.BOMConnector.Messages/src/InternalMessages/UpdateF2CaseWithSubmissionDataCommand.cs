/*
 * Command to fill an F2 case with submission data: case id and URL, title, classification codes, a
 * task-guide key, field data, optional deadline, case-worker contact, case status and land
 * parcels.
 */
using PrivaVia.F2.BOMConnector.Messages.Data;
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class UpdateF2CaseWithSubmissionDataCommand
    {
        public Guid SagId { get; set; }
        /// <summary>
        /// Tells whether the case has already been updated once.
        /// </summary>
        public bool HasUpdatedCaseFirstTime { get; set; }
        public string CaseTitle { get; set; }
        public string CaseUrl { get; set; }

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
