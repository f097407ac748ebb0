
namespace PrivaVia.Product.F2.Common.CAI
{
    public interface ICAIService
    {
        /// <summary>
        /// Query LLM asynchronously
        /// </summary>
        /// <param name="args">Query parameters</param>
        AIAskDTO Ask(CAIAskArgs args);

        /// <summary>
        /// Streaming calls return at once. Results are fetched with PollStreaming and can be ended
        /// with StopStreaming.
        /// </summary>
        AIAskStreamingDTO AskStreaming(CAIAskArgs args);

        /// <summary>
        /// Tune a prompt
        /// </summary>
        /// <param name="args">Query parameters</param>
        AITuneDTO Tune(AITuneArgs args);

        AITuneStreamingDTO TuneStreaming(CAITuneArgs args);

        AIPollStreamingDTO PollStreaming(CAIPollStreamingArgs args);

        void StopStreaming(CAIStopStreamingArgs args);

        /// <summary>
        /// Records a Like or Dislike.
        /// </summary>
        void Evaluate(CAIEvaluationArgs args);
    }
}
