/*
 * Maps a sender to the id of its sending system using the UnitSystemIds setting. The unit ids from
 * UnitHierarchyFinder are tried in their given order, and the first configured one wins. If none
 * matches, the entry under key 0 serves as a fallback; without it the result is null or a failure.
 */
using PrivaVia.Cabinet.Server.Server.NgDP.Interfaces;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.Product.F2.Common;
using System;
using System.Collections.Generic;
using PrivaVia.Collections.Dictionary;
using PrivaVia.Functional;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    public class SenderSystemFinder : ISenderSystemFinder
    {
        private IUnitHierarchyFinder UnitHierarchyFinder => new UnitHierarchyFinder();

        public Result<Guid> GetSenderSystemId(EsdhParty sender)
        {
            var unitIds = UnitHierarchyFinder.Find(sender);
            // unitIds.Value is read after IsFailure is checked.
            if (unitIds.IsFailure)
                return Result.Failure<Guid>(unitIds.Error);
            Guid? senderSystemId = GetSenderSystemId(unitIds.Value);

            // A missing system id is reported with its own error.
            return senderSystemId == null
                ? Result.Failure<Guid>(new PrivaVia.Functional.Error("No sender system has been configured for the sender's units."))
                : Result.Ok(senderSystemId.Value);
        }

        public Guid? GetSenderSystemId(int senderUnitDocId)
            => GetSenderSystemId(UnitHierarchyFinder.Find(senderUnitDocId));

        private Guid? GetSenderSystemId(IEnumerable<int> docSearchIds)
        {
            // A missing setting throws instead of returning a failure, even when called from the
            // Result-returning overload.
            if (NgDPAppSettings.UnitSystemIds.HasValue is false)
                throw new ValidationException("UnitSystemIds hasn't been configured.");

            // Example: ids 12 then 3, with entries for 3 and 0, yields the system of unit 3.
            foreach (var senderUnitDocId in docSearchIds)
            {
                // Guid.Parse throws FormatException when a configured value is not a GUID.
                if (NgDPAppSettings.UnitSystemIds.Value.TryGetValue(senderUnitDocId, out var sendingSystem))
                    return Guid.Parse(sendingSystem);
            }

            if (NgDPAppSettings.UnitSystemIds.Value.TryGetValue(0, out var fallbackValue)) return Guid.Parse(fallbackValue);

            return null;
        }
    }
}
