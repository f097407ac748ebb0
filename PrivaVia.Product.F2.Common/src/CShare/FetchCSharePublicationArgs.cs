/*
 * Identifies by id the publication to fetch.
 */
namespace PrivaVia.Product.F2.Common.CShare;

public class FetchCSharePublicationArgs
{
    public long Id { get; set; }
}
