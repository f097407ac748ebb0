
/*
 * Extends the prompt admin service with create, update and delete calls. Each call returns an
 * AIPromptsDTO.
 */
namespace PrivaVia.Product.F2.Common.CAI
{
    public interface ICAIPromptAdminEditService : ICAIPromptAdminService
    {
        AIPromptsDTO CreatePrompt(CAICreatePromptArgs args);

        AIPromptsDTO UpdatePrompt(CAIUpdatePromptArgs args);

        AIPromptsDTO DeletePrompts(AIDeletePromptsArgs args);
    }
}
