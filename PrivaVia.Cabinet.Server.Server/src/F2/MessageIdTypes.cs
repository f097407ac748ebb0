/*
 * Message id kinds with implicit values: MessageId 0, ReplyTo 1, Reference 2.
 */
namespace PrivaVia.Cabinet.Server.Server.F2
{
    public enum MessageIdTypes
    {
      MessageId,
        ReplyTo,
        Reference
    }
}
