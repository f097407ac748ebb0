/*
 * Upload arguments: artifact type id, name, comment and a byte array named FileGuid.
 */
namespace PrivaVia.Product.F2.Common.Artifacts
{
    public class UploadArtifactArgs
    {
        public string ArtifactTypeId { get; set; }
        public string ArtifactName { get; set; }
        public byte[] FileGuid { get; set; }
        public string Comment { get; set; }
    }
}
