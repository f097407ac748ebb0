/*
 * Read-only access to an order list and a price map keyed by string.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.SelfService.Common
{
    public interface IHaveGetOrders
    {
        List<string> GetOrders { get; }
        Dictionary<string, decimal> GetPrices { get; }
    }
}
