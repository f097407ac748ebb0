/*
 * Command to update a matter's status for one application: final title, optional letter date,
 * matter URL, submission number, log text and an update kind.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class UpdateMatterStatusCommand
    {
        public Guid AnsoegningId { get; set; }
        public string FinalMatterTitle { get; set; }
        public DateTime? LetterDate { get; set; }
        public string MatterUrl { get; set; }
        public int SubmissionNumberOnCase { get; set; }
        public string LogText { get; set; }

        public MatterUpdateKind UpdateKind { get; set; }
    }
}
