/*
 * Supplies the search service base address to the client's constructor.
 */
namespace PrivaVia.F2.CSearch.Client;

public interface ICSearchConfiguration
{
    string CSearchServiceAddress { get; }
}
