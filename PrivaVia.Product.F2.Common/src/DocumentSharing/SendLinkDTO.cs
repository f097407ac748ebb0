/*
 * Ids of the publication and mass operation created by sending a link.
 */
namespace PrivaVia.Product.F2.Common.DocumentSharing
{
    public class SendLinkDTO
    {
        public long PublicationId { get; set; }
        public long MassOperationId { get; set; }
    }
}
