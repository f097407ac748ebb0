/*
 * Reply to the read request: the application's documents, case and matter titles, letter date,
 * classification codes, sender, case type and status, key-value field data, submission number,
 * land parcels and a failure flag.
 */
using PrivaVia.F2.BOMConnector.Messages.Data;
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.BOMConnector.Messages.BOMMessages
{
    public class BOMLaesAnsoegningResponse : IHasError
    {
        public Guid AnsoegningId { get; set; }

        public BOMSubmissionDocument[] Documents { get; set; }
        public string CaseTitle { get; set; }
        public string MatterTitle { get; set; }
        public DateTime LetterDate { get; set; }
        public string JournalPlan { get; set; }
        public string ActionCode { get; set; }
        public string DisposalCode { get; set; }
        public string SenderName { get; set; }
        public string SenderEMail { get; set; }
        public string CaseType { get; set; }

        public BOMCaseStatus CaseStatus { get; set; }

        /// <summary>
        /// A list of pairs rather than a dictionary, so keys may repeat and their order is kept.
        /// </summary>
        public List<KeyValuePair<string, string>> FieldData { get; set; }

        public int SubmissionNumberOnCase { get; set; }

        public BOMMATRLandParcelIdentificationStructure[] LandParcels { get; set; }

        public bool HasError { get; set; }
    }
}
