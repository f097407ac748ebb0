
/*
 * A single read call that returns prompts as an AIPromptsDTO.
 */
namespace PrivaVia.Product.F2.Common.CAI
{
    public interface ICAIPromptService
    {
        AIPromptsDTO GetPrompts();
    }
}
