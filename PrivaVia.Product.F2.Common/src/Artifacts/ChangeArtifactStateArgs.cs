/*
 * Arguments that name an artifact id, an ArtifactAction to apply and a comment.
 */
namespace PrivaVia.Product.F2.Common.Artifacts
{
    public class ChangeArtifactStateArgs
    {
        public long Id { get; set; }
        public ArtifactAction Action { get; set; }
        public string Comment { get; set; }
    }
}
