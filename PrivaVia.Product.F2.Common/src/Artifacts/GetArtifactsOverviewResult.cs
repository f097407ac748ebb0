/*
 * Wraps the ArtifactDTO list for an overview; the list is null until it is assigned.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Artifacts
{
    public class GetArtifactsOverviewResult
    {
        public List<ArtifactDTO> Artifacts { get; set; }
    }
}
