/*
 * Wraps one template node id to delete; outside code can only construct it with that id.
 */
namespace PrivaVia.Product.F2.Common.Templates
{
  public class DeleteDocumentTemplateArgs
  {
    private DeleteDocumentTemplateArgs() { }

    public DeleteDocumentTemplateArgs(long templateNodeId)
    {
      TemplateNodeId = templateNodeId;
    }

    public long TemplateNodeId { get; set; }
  }
}
