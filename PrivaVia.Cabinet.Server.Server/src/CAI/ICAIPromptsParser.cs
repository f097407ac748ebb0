/*
 * Provides Start and Stop, plus prompt lookup by context type and external id.
 */
using PrivaVia.Product.F2.Common.CAI;

namespace PrivaVia.Cabinet.Server.Server.CAI
{
    public interface ICAIPromptsParser
    {
        void Start();

        void Stop();

        string GetPrompt(AIContextType contextType, string externalId);
    }
}
