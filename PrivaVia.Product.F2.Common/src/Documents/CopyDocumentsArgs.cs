/*
 * Holds a list of node ids, a target dossier node id and a template flag, all normally set through
 * the three-argument constructor.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Documents
{
  public class CopyDocumentsArgs
  {
    public List<long> NodeIds { get; set; }
    public long DossierNodeId { get; set; }
    public bool DocIsTemplate { get; set; }

    public CopyDocumentsArgs(List<long> nodeIds, long dossierNodeId, bool docIsTemplate)
    {
      this.NodeIds = nodeIds;
      this.DossierNodeId = dossierNodeId;
      this.DocIsTemplate = docIsTemplate;
    }

    /// <summary>
    /// Marked obsolete so direct calls draw a warning; an instance built this way has NodeIds null
    /// until a serializer fills it.
    /// </summary>
    [System.Obsolete("For serialization only")]
    public CopyDocumentsArgs() { }
  }
}
