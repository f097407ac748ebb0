/*
 * Deleted-document event with no members beyond DocumentBaseEvent.
 */
namespace PrivaVia.F2.Messages.F2DocumentEvents
{
    public class DocumentDeletedEvent : DocumentBaseEvent
    {
    }
}
