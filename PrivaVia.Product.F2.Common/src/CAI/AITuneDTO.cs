/*
 * Holds a tune response in an AIBaseDTO subtype with no fields of its own, forwarding either a
 * conversation id and response or a response and history to the base.
 */
using System;

namespace PrivaVia.Product.F2.Common.CAI
{
    public class AITuneDTO : AIBaseDTO
    {
        [Obsolete("For serialization purposs only")]
        public AITuneDTO()
        {
        }

        public AITuneDTO(Guid conversationId, string response) : base(conversationId, response)
        {
        }

        public AITuneDTO(string response, string history) : base(response, history)
        {
        }

        /// <summary>
        /// Convenience factory that gives the same result as calling the two-string constructor.
        /// </summary>
        public static AITuneDTO Create(String response, string history)
        {
            return new AITuneDTO(response, history);
        }
    }
}
