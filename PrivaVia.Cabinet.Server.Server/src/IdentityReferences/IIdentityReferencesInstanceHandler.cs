/*
 * Create, read, update, delete and search contract for identity references: read all, fetch by int
 * id, by string or by a list of ids, search text with a result limit, create returning an int id,
 * update, and delete.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    public interface IIdentityReferencesInstanceHandler
    {
        List<IdentityReference> ReadAll();

        void DeleteReference(int refId);

        IdentityReference GetReference(int refId);

        IdentityReference GetReference(string reference);

        List<IdentityReference> GetReferences(List<int> refId);

        List<IdentityReference> Search(string searchText, int numbersToFetch);
        int CreateReference(IdentityReference idRef);

        void UpdateReference(IdentityReference idRef);
    }
}
