/*
 * Holds only the mass operation id returned for an import from an uploaded file.
 */
namespace PrivaVia.Product.F2.Common.Templates
{
  public class ImportPhrasesFromUploadedFileResult
  {
    public long MassOperationId { get; set; }
  }
}
