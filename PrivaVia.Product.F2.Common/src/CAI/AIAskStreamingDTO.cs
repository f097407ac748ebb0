/*
 * Offers the same constructor shapes as AIAskDTO but no static factory, and each overload passes
 * its arguments unchanged to AIBaseDTO.
 */
using System;

namespace PrivaVia.Product.F2.Common.CAI
{
    public class AIAskStreamingDTO : AIBaseDTO
    {
        /// <summary>
        /// Code that calls this directly compiles with an obsolete warning.
        /// </summary>
        [Obsolete("For serialization purpose only")]
        public AIAskStreamingDTO()
        {
        }

        public AIAskStreamingDTO(Guid conversationId, String response) : base(conversationId, response)
        {
        }

        public AIAskStreamingDTO(String response, string history) : base(response, history)
        {
        }
    }
}
