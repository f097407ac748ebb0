/*
 * Looks up a sender system Guid from a sender party, wrapped in a Result, or from a unit doc id as
 * a nullable Guid.
 */
using System;
using PrivaVia.Functional;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.NgDP.Interfaces
{
    public interface ISenderSystemFinder
    {
        Result<Guid> GetSenderSystemId(EsdhParty sender);
        Guid? GetSenderSystemId(int senderUnitDocId);
    }
}
