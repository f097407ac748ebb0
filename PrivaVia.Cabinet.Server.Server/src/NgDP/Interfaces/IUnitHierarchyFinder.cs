/*
 * Finds a unit hierarchy as read-only int ids, from a party wrapped in a Result or directly from a
 * unit doc id.
 */
using System.Collections.ObjectModel;
using PrivaVia.Functional;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.NgDP.Interfaces
{
    public interface IUnitHierarchyFinder
    {
        Result<ReadOnlyCollection<int>> Find(EsdhParty party);
        ReadOnlyCollection<int> Find(int unitDocId);
    }
}
