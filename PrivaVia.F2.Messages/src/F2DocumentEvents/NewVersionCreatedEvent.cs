/*
 * Adds the SupressOcrHandling flag to DocumentBaseEvent; it is false unless set.
 */
namespace PrivaVia.F2.Messages.F2DocumentEvents
{
    public class NewVersionCreatedEvent : DocumentBaseEvent
    {
        public bool SupressOcrHandling { get; set; }
    }
}
