/*
 * The result of an artifact download request, holding only a mass operation id.
 */
namespace PrivaVia.Product.F2.Common.Artifacts
{
    public class DownloadArtifactResult
    {
        public long MassOperationId { get; set; }
    }
}
