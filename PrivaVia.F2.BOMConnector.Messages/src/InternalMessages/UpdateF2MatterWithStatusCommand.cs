/*
 * Command to update a matter, given by URL for one application, with a title, text and optional
 * letter date.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class UpdateF2MatterWithStatusCommand
    {
        public Guid AnsoegningId { get; set; }
        public string MatterUrl { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime? LetterDate { get; set; }
    }
}
