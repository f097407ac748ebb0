/*
 * Sends CAI requests to a named target: one generic request typed by AIBaseArgs and AIBaseDTO
 * subtypes with an optional prompt, plus stream polling and stopping.
 */
using Ramone;
using Ramone.Utility;
using PrivaVia.Windows.Configuration;
using PrivaVia.Product.F2.Common.CAI;

namespace PrivaVia.Cabinet.Server.Server.CAI
{
    public interface ICAICommunicationService
    {
        TDTO HandleCAIRequest<TArgs, TDTO>(TArgs args, string target, AIPromptDTO promptDTO = null) where TArgs : AIBaseArgs where TDTO : AIBaseDTO;

        AIPollStreamingDTO PollStreaming(CAIPollStreamingArgs args, string target);

        void StopStreaming(CAIStopStreamingArgs args, string target);
    }
}
