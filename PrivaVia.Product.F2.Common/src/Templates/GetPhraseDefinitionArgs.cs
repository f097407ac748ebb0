/*
 * Requests one phrase definition by id; the class is [Serializable], and outside code can only
 * construct it with that id.
 */
using System;

namespace PrivaVia.Product.F2.Common.Templates
{
  [Serializable]
  public class GetPhraseDefinitionArgs
  {
    public int PhraseId { get; set; }

    private GetPhraseDefinitionArgs() {}

    public GetPhraseDefinitionArgs(int phraseId)
    {
      PhraseId = phraseId;
    }
  }
}
