/*
 * Wraps an ask response as an AIBaseDTO subtype whose constructors add no state and only forward
 * their arguments to matching base constructors.
 */
using System;

namespace PrivaVia.Product.F2.Common.CAI
{
    public class AIAskDTO : AIBaseDTO
    {
        [Obsolete("For serialization purpose only")]
        public AIAskDTO()
        {
        }

        public AIAskDTO(Guid conversationId, String response) : base(conversationId, response)
        {
        }

        public AIAskDTO(String response, string history) : base(response, history)
        {
        }

        /// <summary>
        /// Same as the response-and-history constructor, returning a new instance on each call.
        /// </summary>
        public static AIAskDTO Create(String response, string history)
        {
            return new AIAskDTO(response, history);
        }
    }
}
