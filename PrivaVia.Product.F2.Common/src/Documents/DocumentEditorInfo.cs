/*
 * Pairs one document node id with a list of concurrent editor entries.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Documents
{
  public class DocumentEditorInfo
  {
    public long DocumentNodeId { get; set; }
    public List<F2ConcurrentEditorInfo> EditorInfos { get; set; }
  }
}
