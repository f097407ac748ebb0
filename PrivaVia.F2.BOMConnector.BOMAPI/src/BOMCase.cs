/*
 * Holds one persisted BOM case row keyed by NodeId, with status, phase, initiative, deadline and
 * case-worker contact details. Update overwrites every value and raises one of two change flags
 * for each group that differs. RegisterSending lowers both flags, so together they mark what
 * changed since the last report.
 */
using PrivaVia.Database.Generic;
using CuttingEdge.Conditions;
using System;

namespace PrivaVia.F2.BOMConnector.BOMAPI
{
    [Relation("BOMCase")]
    public class BOMCase
    {
        #region Properties

        /// <summary>
        /// NodeId is supplied by the caller rather than generated, and the constructor requires it
        /// to be above zero.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = false)]
        public long NodeId { get; protected set; }
        public string Status { get; protected set; }
        public string Phase { get; protected set; }
        public string Initiative { get; protected set; }
        public DateTime? Deadline { get; protected set; }
        public string CaseWorkerName { get; protected set; }
        public string CaseWorkerEMail { get; protected set; }
        public string CaseWorkerPhoneNumber { get; protected set; }
        public bool StatusModifiedSinceLastSent { get; protected set; }
        public bool CaseWorkerModifiedSinceLastSent { get; protected set; }
        public DateTime LastUpdated { get; protected set; }
        #endregion Properties

        #region Constructors

        public BOMCase() { }  // Constructor to allow db serialization

        /// <summary>
        /// Status, phase and initiative must be non-empty, while the three case-worker values may
        /// be empty but not null. A failed check throws before any field is assigned.
        /// </summary>
        public BOMCase(long nodeId, string status, string phase, string initiative, DateTime? deadline, string caseWorkerName, string caseWorkerEMail, string caseWorkerPhoneNumber)
        {
            Condition.Requires(nodeId, "nodeId").IsGreaterThan(0);
            Condition.Requires(status, "status").IsNotNullOrEmpty();
            Condition.Requires(phase, "phase").IsNotNullOrEmpty();
            Condition.Requires(initiative, "initiative").IsNotNullOrEmpty();
            Condition.Requires(caseWorkerName, "caseWorkerName").IsNotNull();
            Condition.Requires(caseWorkerEMail, "caseWorkerEMail").IsNotNull();
            Condition.Requires(caseWorkerPhoneNumber, "caseWorkerPhoneNumber").IsNotNull();

            NodeId = nodeId;
            Status = status;
            Phase = phase;
            Initiative = initiative;
            Deadline = deadline;
            CaseWorkerName = caseWorkerName;
            CaseWorkerEMail = caseWorkerEMail;
            CaseWorkerPhoneNumber = caseWorkerPhoneNumber;

            LastUpdated = DateTime.Now;
            // A new case starts with both flags lowered, so nothing counts as changed until a
            // later Update differs from these values.
            StatusModifiedSinceLastSent = false;
            CaseWorkerModifiedSinceLastSent = false;
        }
        #endregion Constructors

        #region Api

        public void Update(string status, string phase, string initiative, DateTime? deadline, string caseWorkerName, string caseWorkerEMail, string caseWorkerPhoneNumber)
        {
            Condition.Requires(status, "status").IsNotNullOrEmpty();
            Condition.Requires(phase, "phase").IsNotNullOrEmpty();
            Condition.Requires(initiative, "initiative").IsNotNullOrEmpty();
            Condition.Requires(caseWorkerName, "caseWorkerName").IsNotNull();
            Condition.Requires(caseWorkerEMail, "caseWorkerEMail").IsNotNull();
            Condition.Requires(caseWorkerPhoneNumber, "caseWorkerPhoneNumber").IsNotNull();

            // The comparisons run against the stored values before the assignments below. Example:
            // an Update with identical status data but a new email leaves
            // StatusModifiedSinceLastSent as it was and sets CaseWorkerModifiedSinceLastSent.
            // Flags are only raised here, never lowered, so an earlier change stays flagged
            // through later identical updates.
            if (status != Status || phase != Phase || initiative != Initiative || deadline != Deadline)
            {
                StatusModifiedSinceLastSent = true;
            }
            if (caseWorkerName != CaseWorkerName || caseWorkerEMail != CaseWorkerEMail || caseWorkerPhoneNumber != CaseWorkerPhoneNumber)
            {
                CaseWorkerModifiedSinceLastSent = true;
            }


            Status = status;
            Phase = phase;
            Initiative = initiative;
            Deadline = deadline;
            CaseWorkerName = caseWorkerName;
            CaseWorkerEMail = caseWorkerEMail;
            CaseWorkerPhoneNumber = caseWorkerPhoneNumber;

            // LastUpdated advances on every call, even when no value differed.
            LastUpdated = DateTime.Now;
        }

        // Nulstil ændringsflag når vi informerer BOM-registret om sagens status
        public void RegisterSending()
        {
            // Both flags are cleared together even if only one was set. LastUpdated is not
            // touched, and nothing in this method writes to the database.
            StatusModifiedSinceLastSent = false;
            CaseWorkerModifiedSinceLastSent = false;
        }

        #endregion
    }
}
