/*
 * Kinds of change made to an artifact: activation, deactivation, switching the active version, and
 * upload.
 */
namespace PrivaVia.Product.F2.Common.Artifacts
{
    public enum ArtifactAction
    {
        Activation,
        Deactivation,
        SetActiveVersion,
        Upload
    }
}
