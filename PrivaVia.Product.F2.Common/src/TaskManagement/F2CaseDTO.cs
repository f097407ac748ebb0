/*
 * Flat data carrier for a case's details, with no behaviour of its own. The properties marked
 * nullable may be absent. CaseNumber, CprCvrNumber, CreatedByUserName and Title are declared
 * non-nullable, but they have no initializer and stay null until set. CreatedDate, LastUpdated and
 * ModifiedDate are non-nullable DateTime values that default to DateTime.MinValue when unset.
 * ClosedDate and Deadline can be left null.
 */
using PrivaVia.Database;
using PrivaVia.Utility;
using System.Xml.Serialization;
using System.Xml.XPath;
using Castle.Core.Internal;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class F2CaseDTO
    {
        public string CaseNumber { get; set; }
        public string? CaseWorker { get; set; }
        public bool Closed { get; set; }
        public DateTime? ClosedDate { get; set; }
        public string CprCvrNumber { get; set; }
        public string CreatedByUserName { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? Deadline { get; set; }
        public string? DeletionAction { get; set; }
        public int? ExternalAccessCode { get; set; }
        public string? ExternalId { get; set; }
        public string? JournalPlan { get; set; }
        public int? JournalPlanCode { get; set; }
        public string? Keywords { get; set; }
        public DateTime LastUpdated { get; set; }
        public string? LastUpdatedByUserName { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string? PreviousCaseNumber { get; set; }
        public string? ProcessInstructions { get; set; }
        public string? ProgressCodeCode { get; set; }
        public string? ProgressCodeTitle { get; set; }
        public string? ProgressCodeDescription { get; set; }
        public string? ResponsibleName { get; set; }
        public string? ResponsibleUnit { get; set; }
        public string? SupplementaryCaseWorkerNames { get; set; }
        public string Title { get; set; }
    }
}
