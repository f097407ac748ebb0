/*
 * Has the same constructor set as AITuneDTO minus the static factory, and every overload passes
 * its arguments unchanged to AIBaseDTO.
 */
using System;

namespace PrivaVia.Product.F2.Common.CAI
{
    public class AITuneStreamingDTO : AIBaseDTO
    {
        /// <summary>
        /// Code that calls this directly gets an obsolete warning.
        /// </summary>
        [Obsolete("For serialization purposs only")]
        public AITuneStreamingDTO()
        {
        }

        public AITuneStreamingDTO(Guid conversationId, string response) : base(conversationId, response)
        {
        }

        public AITuneStreamingDTO(string response, string history) : base(response, history)
        {
        }
    }
}
