/*
 * Fields needed to create a prompt; XmlInclude lets XmlSerializer carry the update subclass
 * wherever this type is declared.
 */
namespace PrivaVia.Product.F2.Common.CAI;

using System;
using System.Xml.Serialization;

[XmlInclude(typeof(CAIUpdatePromptArgs))]
public class CAICreatePromptArgs
{
  public CAICreatePromptArgs(string? externalId, string? prompt, string title, string? group, AIContextType contextType)
  {
    ExternalId = externalId;
    Prompt = prompt;
    Title = title;
    Group = group;
    ContextType = contextType;
  }

  /// <summary>
  /// Copies only the content fields from the DTO; its Id, IsStandard and Visibility are not carried
  /// over.
  /// </summary>
  public CAICreatePromptArgs(AIPromptDTO dto) : this(dto.ExternalId, dto.Prompt, dto.Title, dto.Group, dto.ContextType) {}

  [Obsolete("For serialization purposes only")]
  public CAICreatePromptArgs() {}

  public string? ExternalId { get; set; }
  public string? Prompt { get; set; }
  public string Title { get; set; }
  public string? Group { get; set; }
  public AIContextType ContextType { get; set; }
}
