/*
 * A result that holds only a mass operation id for the state change.
 */
namespace PrivaVia.Product.F2.Common.Artifacts
{
    public class ChangeArtifactStateResult
    {
        public long MassOperationId { get; set; }
    }
}
