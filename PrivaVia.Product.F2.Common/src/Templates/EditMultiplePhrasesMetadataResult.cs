/*
 * Holds a single mass operation id as the result of a multi-phrase metadata edit.
 */
namespace PrivaVia.Product.F2.Common.Templates
{
  public class EditMultiplePhrasesMetadataResult
  {
    public long MassOperationId { get; set; }
  }
}
