/*
 * Chooses the language model provider, with fixed values GPT 0 and LLaMA 1.
 */
namespace PrivaVia.Product.F2.Common.CAI
{
    public enum AIProviderType
    {
        GPT = 0,

        LLaMA = 1,
    }
}
