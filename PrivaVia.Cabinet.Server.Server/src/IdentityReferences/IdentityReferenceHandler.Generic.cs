/*
 * Gives one identity reference type T a non-generic face, so handlers for different T can share
 * one collection typed as IIdentityReferencesInstanceHandler. Each method builds a fresh
 * GenericHandler<T> and forwards to it, so no state is kept between calls.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.IdentityReferences;
using System;
using System.Collections.Generic;
using System.Linq;


namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    public class IdentityReferenceHandler<T> : IIdentityReferencesInstanceHandler where T : IdentityReference, new()
    {
        public List<IdentityReference> ReadAll()
        {
            var references = new List<IdentityReference>();
            references.AddRange(new GenericHandler<T>().ReadAll());
            return references;
        }

        public void DeleteReference(int refId)
        {
            new GenericHandler<T>().DeleteById(refId);
        }

        public IdentityReference GetReference(int refId)
        {
            // FirstOrDefault gives null when no row matches, and FindReferenceWithType relies on
            // that null to move on to the next type.
            return new GenericHandler<T>().Read("IdentityReferenceId = @param1", refId).FirstOrDefault();
        }

        public IdentityReference GetReference(string reference)
        {
            return new GenericHandler<T>().Read($"{nameof(IdentityReference.Reference)} = @param1", reference).FirstOrDefault();
        }

        public List<IdentityReference> GetReferences(List<int> refIds)
        {
            // The ids are widened to long for ReadFromIds, and the list's own count is passed
            // along with them.
            return new GenericHandler<T>().ReadFromIds(refIds.Select(id => (long)id).ToList(), "IdentityReferenceId", refIds.Count).Cast<IdentityReference>().ToList();
        }

        public int CreateReference(IdentityReference idRef)
        {
            // The cast throws InvalidCastException when idRef is another IdentityReference subtype
            // than T, and the value Create returns is narrowed to int.
            return (int)new GenericHandler<T>().Create((T)idRef);
        }

        public List<IdentityReference> Search(string searchText, int numbersToFetch)
        {
            var columnValueMap = new Dictionary<string, object>();
            // Appending "%" makes this a prefix match: "Ab" becomes "Ab%" and matches references
            // starting with Ab.
            columnValueMap.Add("searchText", searchText + "%");
            return new GenericHandler<T>().Read("Reference LIKE @searchText", columnValueMap, numbersToFetch).Cast<IdentityReference>().ToList();
        }

        public void UpdateReference(IdentityReference idRef)
        {
            new GenericHandler<T>().Update((T)idRef);
        }
    }
}
