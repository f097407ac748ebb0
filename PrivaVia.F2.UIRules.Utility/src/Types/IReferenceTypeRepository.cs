/*
 * Contract for registering reference types by name, fetching or testing for one by name, and
 * listing the registered types.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public interface IReferenceTypeRepository
    {
        void RegisterReferenceType(string name, ReferenceType referenceType);

        bool TryGetReferenceType(string name, out ReferenceType referenceType);

        bool HasReferenceType(string name);

        ICollection<ReferenceType> GetReferenceTypes();
    }
}
