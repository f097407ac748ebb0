/*
 * Holds two flags: whether this is a reply, and whether to redirect to the newest reply key.
 */
namespace F2ExtensionGenerator.Base.Specification
{
    public class ReplyInformation
    {
        public bool IsReply { get; set; }

        public bool RedirectToNewestReplyKey { get; set; }
    }
}
