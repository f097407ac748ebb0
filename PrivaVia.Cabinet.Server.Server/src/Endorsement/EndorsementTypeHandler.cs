/*
 * Replaces the remark types of an endorsement as a whole. Saving first asserts that the node is
 * not locked, then deletes every stored row for the endorsement, then creates one row per given
 * type. Each instance owns its own generic handler and lock service.
 */
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Database.Generic;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.Endorsement
{
    class EndorsementTypeHandler
    {
        private GenericHandler<EndorsementType> handler;
        private NodeLockService lockService;

        public EndorsementTypeHandler()
        {
            this.handler = new GenericHandler<EndorsementType>();
            this.lockService = new NodeLockService();
        }

        public List<EndorsementType> GetTypesForEndorsment(long endorsementId)
        {
            // Selects the rows whose EndorsementId equals the given id through a named parameter.
            return this.handler.Read("EndorsementId = @endorsementId", new {endorsementId}, -1, "EndorsementId");
        }

        public void SaveTypes(IEnumerable<EndorsementType> types, long endorsementId, long nodeId)
        {
            this.lockService.AssertNotLocked(nodeId);

            // Delete-then-create means an empty list leaves the endorsement with no types at all.
            // If the lock assertion throws, nothing is deleted.
            this.ResetEndorsementTypes(endorsementId);
            foreach (var type in types)
            {
                // Overwrites whatever id the incoming type carried, so every new row belongs to
                // this endorsement.
                type.EndorsementId = endorsementId;
                this.Create(type);
            }
        }

        private void ResetEndorsementTypes(long endorsementId)
        {
            var types = this.GetTypesForEndorsment(endorsementId);
            foreach (var existingType in types)
            {
                this.Delete(existingType);
            }
        }

        private void Create(EndorsementType type)
        {
            this.handler.Create(type);
        }

        private void Delete(EndorsementType type)
        {
            this.handler.Delete(type);
        }

    }
}
