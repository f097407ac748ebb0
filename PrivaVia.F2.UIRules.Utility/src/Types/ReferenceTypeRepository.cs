/*
 * Registry of reference types keyed by name. It is backed by a ConcurrentDictionary with ordinal
 * case-insensitive keys, so "Customer" and "customer" name the same entry.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class ReferenceTypeRepository : IReferenceTypeRepository
    {
        protected ConcurrentDictionary<string, ReferenceType> ReferenceTypes { get; set; }

        public ReferenceTypeRepository()
        {
            ReferenceTypes = new ConcurrentDictionary<string, ReferenceType>(System.StringComparer.OrdinalIgnoreCase);
        }

        public bool HasReferenceType(string name)
        {
            return ReferenceTypes.ContainsKey(name);
        }

        public void RegisterReferenceType(string name, ReferenceType referenceType)
        {
            // TryAdd keeps the first registration. A later one under the same name, in any casing,
            // is ignored without error.
            ReferenceTypes.TryAdd(name, referenceType);
        }

        public bool TryGetReferenceType(string name, out ReferenceType referenceType)
        {
            if (ReferenceTypes.TryGetValue(name, out ReferenceType support))
            {
                referenceType = support;
                return true;
            }
            else
            {
                referenceType = null;
                return false;
            }
        }

        public ICollection<ReferenceType> GetReferenceTypes()
        {
            // Returns the values held at the time of the call, in no defined order.
            return ReferenceTypes.Values;
        }
    }
}
