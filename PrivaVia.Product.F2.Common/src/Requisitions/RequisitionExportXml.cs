/*
 * Turns a RequisitionDTO into a flat export record for XML. The copying constructor copies names,
 * unit names, dates, comments and the computed Status from the DTO, and takes the return-to e-mail
 * from the caller. It leaves out the numeric doc and membership ids and NodeId. After construction
 * the record shares only the RequisitionTypes list with the DTO, and that list is kept out of the
 * XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class RequisitionExportXml
    {
        public long Id { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string CreatedByUserName { get; set; }
        public string CreatedByUnitName { get; set; }
        public string ReceiverUserName { get; set; }
        public string ReceiverUnitName { get; set; }

        public string ReturnToUserName { get; set; }
        public string ReturnToUnitName { get; set; }
        public string ReturnToEmail { get; set; }

        public DateTime? SentDate { get; set; }
        public bool Sent { get; set; }
        public string SentByUserName { get; set; }
        public string SentByUnitName { get; set; }
        public DateTime? EditedAfterSentDate { get; set; }
        public bool EditedAfterSent { get; set; }
        public string EditedAfterSentByUserName { get; set; }
        public DateTime? RetractedDate { get; set; }
        public bool Retracted { get; set; }
        public string RetractedByUserName { get; set; }
        public string RetractedByUnitName { get; set; }
        public DateTime? SeenDate { get; set; }
        public bool Seen { get; set; }
        public string SeenByUserName { get; set; }
        public string SeenByUnitName { get; set; }
        public DateTime? ExecutedDate { get; set; }
        public bool Executed { get; set; }
        public string ExecutedByUserName { get; set; }
        public string ExecutedByUnitName { get; set; }
        public string ExecutedComment { get; set; }
        public DateTime? AssessedDate { get; set; }
        public bool Assessed { get; set; }
        public string AssessedByUserName { get; set; }
        public string AssessedByUnitName { get; set; }
        public int? Assessment { get; set; }
        public bool Approved { get; set; }
        public string AssessedComment { get; set; }
        public DateTime? Deadline { get; set; }
        public string Description { get; set; }
        public RequisitionStatusTypes Status { get; set; }
        public DateTime LastUpdatedDateTime { get; set; }
        public string LastUpdatedByUserName { get; set; }

        /// <summary>
        /// XmlIgnore keeps XmlSerializer from writing this list, so it only carries the DTO's types
        /// in memory.
        /// </summary>
        [XmlIgnore]
        public List<RequisitionTypeDTO> RequisitionTypes { get; set; }
        /// <summary>
        /// Written to the XML. The parameterless constructor sets it to an empty list, and the
        /// copying constructor adds no entries.
        /// </summary>
        public List<string> RequisitionChoices { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild the object when
        /// reading. RequisitionChoices is not null right after construction.
        /// </summary>
        public RequisitionExportXml()
        {
            RequisitionChoices = new List<string>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first so RequisitionChoices exists. A null dto
        /// throws NullReferenceException when dto.Id is read.
        /// </summary>
        public RequisitionExportXml(RequisitionDTO dto, string returnToEmail) : this()
        {
            Id = dto.Id;
            CreatedDate = dto.CreatedDate;
            CreatedByUserName = dto.CreatedByUserName;
            CreatedByUnitName = dto.CreatedByUnitName;
            ReceiverUserName = dto.ReceiverUserName;
            ReceiverUnitName = dto.ReceiverUnitName;
            SentDate = dto.SentDate;
            // Unlike RequisitionDTO's get-only flags, these are settable because XmlSerializer
            // only writes read-write properties. Each flag is set from HasValue of the date copied
            // just before it, e.g. a null SentDate gives Sent false.
            Sent = SentDate.HasValue;
            SentByUserName = dto.SentByUserName;
            SentByUnitName = dto.SentByUnitName;
            ReturnToUserName = dto.ReturnToUserName;
            ReturnToUnitName = dto.ReturnToUnitName;
            // The e-mail comes from the returnToEmail argument, not from the DTO.
            ReturnToEmail = returnToEmail;
            EditedAfterSentDate = dto.EditedAfterSentDate;
            EditedAfterSent = EditedAfterSentDate.HasValue;
            EditedAfterSentByUserName = dto.EditedAfterSentByUserName;
            RetractedDate = dto.RetractedDate;
            Retracted = RetractedDate.HasValue;
            RetractedByUserName = dto.RetractedByUserName;
            RetractedByUnitName = dto.RetractedByUnitName;
            SeenDate = dto.SeenDate;
            Seen = SeenDate.HasValue;
            SeenByUserName = dto.SeenByUserName;
            SeenByUnitName = dto.SeenByUnitName;
            ExecutedDate = dto.ExecutedDate;
            Executed = ExecutedDate.HasValue;
            ExecutedByUserName = dto.ExecutedByUserName;
            ExecutedByUnitName = dto.ExecutedByUnitName;
            ExecutedComment = dto.ExecutedComment;
            AssessedDate = dto.AssessedDate;
            Assessed = AssessedDate.HasValue;
            AssessedByUserName = dto.AssessedByUserName;
            AssessedByUnitName = dto.AssessedByUnitName;
            Assessment = dto.Assessment;
            // Copied as-is, not derived from a date, so it can be true while AssessedDate is null.
            Approved = dto.Approved;
            AssessedComment = dto.AssessedComment; 
            Deadline = dto.Deadline;
            Description = dto.Description;
            // Snapshot of the DTO's priority chain at this moment. For example, a DTO with both
            // RetractedDate and AssessedDate set exports Retracted. Later changes to the DTO do
            // not update it.
            Status = dto.Status;
            LastUpdatedDateTime = dto.LastUpdatedDateTime;
            LastUpdatedByUserName = dto.LastUpdatedByUserName;
            // Assigns the same list instance, so entries added or removed through either object
            // show in both.
            RequisitionTypes = dto.RequisitionTypes;

        }
    }
}
