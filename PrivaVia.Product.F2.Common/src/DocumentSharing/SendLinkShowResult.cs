/*
 * Reports whether mail is sent and whether a mass operation started, with its id.
 */
namespace PrivaVia.Product.F2.Common.DocumentSharing
{
    public class SendLinkShowResult
    {
        public bool SendingMail { get; set; }
        public bool StartedMassOperation { get; set; }
        public long MassOperationId { get; set; }
    }
}
