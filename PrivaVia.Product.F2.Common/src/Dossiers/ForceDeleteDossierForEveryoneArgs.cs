/*
 * Identifies one dossier to force-delete by its node id and last-updated time. The parameterless
 * constructor is marked Obsolete and kept only for the serializer. Create<T> builds the arguments
 * from any object that has both a NodeId and a LastUpdated value.
 */
using PrivaVia.Product.F2.Common.Interfaces;
using System;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class ForceDeleteDossierForEveryoneArgs
    {
        public long NodeId { get; set; }
        public DateTime LastUpdated { get; set; }

        [Obsolete("For serialization only")]
        public ForceDeleteDossierForEveryoneArgs()
        {
        }

        public ForceDeleteDossierForEveryoneArgs(long nodeId, DateTime lastUpdated)
        {
            NodeId = nodeId;
            LastUpdated = lastUpdated;
        }

        public static ForceDeleteDossierForEveryoneArgs Create<T>(T t) where T : INodeId, ILastUpdated
        {
            return new ForceDeleteDossierForEveryoneArgs(nodeId: t.NodeId, lastUpdated: t.LastUpdated);
        }
    }
}
