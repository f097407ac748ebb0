/*
 * Editable prompt definition for collection views. An Id of -1 marks a prompt not yet stored,
 * which New and Copy both produce. GetIdentifier lets a view track items by id, and AreEqual
 * detects content changes.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System;

public class AIPromptDTO : ICollectionViewItemIdentifier
{  
  public static AIPromptDTO New()
  {
    // New prompts default to the Dossier context and AdminOnly visibility, which IsVisible treats
    // as hidden from standard users.
    return new AIPromptDTO
    {
      Id = -1,
      ContextType = AIContextType.Dossier,
      Visibility = AIVisibilityType.AdminOnly
    };
  }

  public AIPromptDTO(long id, string? externalId, string? prompt, string title, string? group, AIContextType contextType, bool isStandard, AIVisibilityType visibility)
  {
    Id = id;
    ExternalId = externalId;
    Prompt = prompt;
    Title = title;
    Group = group;
    ContextType = contextType;
    IsStandard = isStandard;
    Visibility = visibility;
  }

  [Obsolete("For serialization purposes only")]
  public AIPromptDTO() {}

  public long Id { get; set; }
  public string? ExternalId { get; set; }
  public string? Prompt { get; set; }
  public string Title { get; set; }
  public string? Group { get; set; }
  public AIContextType ContextType { get; set; }
  public bool IsStandard { get; set; }
  public AIVisibilityType Visibility { get; set; }
  public bool IsNew => Id == -1;

  public int GetIdentifier()
  {
    // A 64-bit id is folded into a 32-bit hash, so distinct ids can share an identifier.
    return Id.GetHashCode();
  }

  public bool AreEqual(ICollectionViewItemIdentifier? obj)
  {
    // Compares content only: Id and IsStandard are left out, so prompts with different ids but
    // equal text, title, group, context, visibility and external id count as equal; null or
    // another type gives false.
    return obj is AIPromptDTO model &&
           ExternalId == model.ExternalId &&
           ContextType == model.ContextType &&
           Visibility == model.Visibility &&
           Prompt == model.Prompt &&
           Group == model.Group &&
           Title == model.Title;
  }

  /// <summary>
  /// Creates a new prompt based on an existing prompt to set up for duplication logic.
  /// </summary>
  public static AIPromptDTO Copy(AIPromptDTO model) => new(-1, 
    externalId: "", 
    prompt: model.Prompt, 
    title: model.Title, 
    group: model.Group, 
    contextType: model.ContextType,
    false,
    AIVisibilityType.AdminOnly);
}
