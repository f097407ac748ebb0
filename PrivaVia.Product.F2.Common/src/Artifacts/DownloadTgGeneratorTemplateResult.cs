/*
 * A result that holds only a mass operation id, like the other artifact results.
 */
namespace PrivaVia.Product.F2.Common.Artifacts
{
    public class DownloadTgGeneratorTemplateResult
    {
        public long MassOperationId { get; set; }
    }
}
