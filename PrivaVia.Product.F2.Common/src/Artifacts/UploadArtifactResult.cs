/*
 * The result of an artifact upload, holding only a mass operation id.
 */
namespace PrivaVia.Product.F2.Common.Artifacts
{
    public class UploadArtifactResult
    {
        public long MassOperationId { get; set; }
    }
}
