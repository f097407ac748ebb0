/*
 * Reads and writes PublicDisclosure records, which are looked up by their case node id. Save is an
 * upsert keyed on Case_NodeId, not on the object's own key. Delete also removes rows by case node
 * id.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    public class PublicDisclosureHandler
    {
        private readonly GenericHandler<PublicDisclosure> Handler = new GenericHandler<PublicDisclosure>();

        public List<PublicDisclosure> ReadAll() => Handler.ReadAll();

        public PublicDisclosure GetFromCaseNodeId(long caseNodeId)
        {
            var matches = Handler.Read("case_NodeId = @param1", caseNodeId);
            // Returns null both when no row and when more than one row has this case node id.
            return matches.Count == 1 ? matches.FirstOrDefault() : null;
        }

        /// <summary>
        /// The list's own count is passed as defaultTopValue.
        /// </summary>
        public List<PublicDisclosure> GetPublicDisclosuresForIds(List<long> publicDisclosureIds) => Handler.ReadFromIds(publicDisclosureIds, "Id", defaultTopValue: publicDisclosureIds.Count);

        public PublicDisclosure Save(PublicDisclosure publicDisclosure)
        {
            // The existing row is matched by Case_NodeId, so an incoming object with a different
            // key still updates the stored row for that case.
            var existingPublicDisclosure = Handler.Read("case_NodeId = @param1", publicDisclosure.Case_NodeId).FirstOrDefault();
            if (existingPublicDisclosure is not null)
            {
                existingPublicDisclosure.Update(publicDisclosure);
                Handler.Update(existingPublicDisclosure);
                // The updated object is returned as it is held in memory; it is not read back.
                return existingPublicDisclosure;
            }

            // Only reached when no row has this case node id; the new row is read back by its key.
            long newPdId = (long)Handler.Create(publicDisclosure);

            return Handler.Get(newPdId);
        }

        public void Delete(long caseNodeId) => Handler.Delete("case_NodeId = @param1", caseNodeId);
    }
}
