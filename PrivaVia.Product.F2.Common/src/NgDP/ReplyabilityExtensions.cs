/*
 * Converts between Replyability and bool: only IsReplyable maps to true and any other value maps
 * to false, while true and false map back to IsReplyable and IsNotReplyable.
 */
namespace PrivaVia.Product.F2.Common.NgDP
{
    public static class ReplyabilityExtensions
    {
        public static bool ToBool(this Replyability replyability)
            => replyability == Replyability.IsReplyable;


        public static Replyability ToReplyability(this bool canReply)
            => canReply
                ? Replyability.IsReplyable
                : Replyability.IsNotReplyable;
    }
}
