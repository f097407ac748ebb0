
/*
 * Admin prompt operations: listing, setting visibility and importing. Each one returns an
 * AIPromptsDTO.
 */
namespace PrivaVia.Product.F2.Common.CAI
{
    public interface ICAIPromptAdminService
    {
        AIPromptsDTO GetAdminPrompts();

        AIPromptsDTO SetPromptsVisibility(AIPromptsVisibilityArgs args);

        AIPromptsDTO ImportPrompts(CAIImportPromptsArgs args);
    }
}
