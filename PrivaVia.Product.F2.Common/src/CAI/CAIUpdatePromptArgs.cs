/*
 * Update request: the create fields inherited from CAICreatePromptArgs plus the Id of the stored
 * prompt to change.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System;

public class CAIUpdatePromptArgs : CAICreatePromptArgs
{
  public CAIUpdatePromptArgs(long id, string? externalId, string? prompt, string title, string? group, AIContextType contextType) 
    : base(externalId, prompt, title, group, contextType)
  {
    Id = id;
  }
  
  /// <summary>
  /// Unlike the base class's DTO constructor, this one also copies the DTO's Id.
  /// </summary>
  public CAIUpdatePromptArgs(AIPromptDTO dto) : this(dto.Id, dto.ExternalId, dto.Prompt, dto.Title, dto.Group, dto.ContextType) {}

  [Obsolete("For serialization purposes only")]
  public CAIUpdatePromptArgs() {}

  public long Id { get; set; }
}
