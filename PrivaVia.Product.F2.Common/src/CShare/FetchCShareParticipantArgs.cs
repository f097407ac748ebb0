/*
 * Identifies by publication id the publication whose participant is fetched.
 */
namespace PrivaVia.Product.F2.Common.CShare;

public class FetchCShareParticipantArgs
{
    public long PublicationId { get; set; }
}
