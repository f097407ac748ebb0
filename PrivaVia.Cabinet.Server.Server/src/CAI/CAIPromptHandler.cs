/*
 * Reads and writes stored AI prompts through a generic data handler using parameterized SQL filter
 * fragments, where @param1, @param2 and so on bind to the trailing arguments in order. Besides
 * plain create, read, update and delete by id or external id, it checks whether an external id or
 * a title is already taken by another prompt.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.CAI.Models;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CAI;

namespace PrivaVia.Cabinet.Server.Server.CAI;

internal class CAIPromptHandler
{
    private GenericHandler<CAIPrompt> Handler { get; }
    public CAIPromptHandler()
    {
        Handler = new GenericHandler<CAIPrompt>();
    }

    public List<CAIPrompt> GetAll(AIVisibilityType visibilityLevel, bool onlyStandard)
    {
        // Visibility is compared with <=, so a caller at a given level also sees prompts of every
        // lower level.
        return onlyStandard 
            ? Handler.Read("IsStandard = 1 AND Visibility <= @param1", visibilityLevel)
            : Handler.Read("Visibility <= @param1", visibilityLevel);
    }  
    
    public List<CAIPrompt> GetAllStandard(AIContextType contextType)
    {
        return Handler.Read("ContextType = @param1 AND IsStandard = 1", contextType);
    }

    public CAIPrompt Get(long id)
    {
        // Returns null when no prompt has this id.
        return Handler.Read("Id = @param1", id).FirstOrDefault();
    }

    public CAIPrompt Get(string externalId)
    {
        return Handler.Read("ExternalId = @param1", externalId).FirstOrDefault();
    }

    public long Create(CAIPrompt prompt)
    {
        // The id returned by Create is cast to long, so the handler's return must hold a long
        // value.
        return (long)Handler.Create(prompt);
    }

    public void Update(CAIPrompt prompt)
    {
        Handler.Update(prompt);
    }

    public void Delete(long id)
    {
        Handler.Delete("Id = @param1", id);
    }

    public void Delete(List<string> externalIds)
    {
        // Returning early avoids building "ExternalId in ()", which is not valid SQL.
        if (!externalIds.Any()) return;
        // Builds one placeholder per id, e.g. three ids give "@param1,@param2,@param3", matched in
        // order to the array passed below.
        var ids = string.Join(",", externalIds.Select((id, index) => "@param" + (index + 1)));
        Handler.Delete($"ExternalId in ({ids})", externalIds.Cast<object>().ToArray());
    }

    public bool IsExternalIdInUse(long id, string externalId)
    {
        // Excluding the prompt's own id lets an edited prompt keep its external id. Passing an id
        // no row has checks all prompts.
        return Handler.Read("ExternalId = @param1 AND Id != @param2", externalId, id).Any();
    }

    public bool IsTitleInUse(long id, string title, AIContextType type, string group)
    {
        // COALESCE makes a null grouping and an empty grouping count as the same group, so both
        // collide on the same title and context type.
        return Handler.Read(
                """
                Title = @param1 
                  AND ContextType = @param2 
                  AND COALESCE([Grouping], '') = COALESCE(@param3, '')
                  AND Id != @param4
                """, title, type, group, id)
            .Any();
    }
}
