/*
 * Event carrying a dossier node id and whether delivery succeeded.
 */
namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class AnswerDeliveredEvent
    {
        public long DossierNodeId { get; set; }
        public bool Success { get; set; }
    }
}
