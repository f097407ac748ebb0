/*
 * Command to create an F2 matter at a creation URL for one application, with title, text, an
 * optional letter date and sender name and email.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class CreateF2MatterCommand
    {
        public Guid AnsoegningId { get; set; }
        public string CreateMatterUrl { get; set; }

        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime? LetterDate;
        public string SenderName { get; set; }
        public string SenderEMail { get; set; }
    }
}
