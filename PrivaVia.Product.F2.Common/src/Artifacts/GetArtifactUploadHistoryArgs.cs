/*
 * The argument naming the artifact id for an upload history request.
 */
namespace PrivaVia.Product.F2.Common.Artifacts
{
    public class GetArtifactUploadHistoryArgs
    {
        public long ArtifactId { get; set; }
    }
}
