/*
 * Wraps a list of phrase definitions for serialization, and keeps Elements non-null after either
 * constructor.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Templates
{
  [System.Serializable]
  public class PhraseDefinitionListDTO
  {
    public List<PhraseDefinitionDTO> Elements { get; set; }

    public PhraseDefinitionListDTO() 
    { 
      Elements = new List<PhraseDefinitionDTO>();
    }

    public PhraseDefinitionListDTO(List<PhraseDefinitionDTO> elements)
    {
      // Stores the list it is given without copying it; only a null argument is replaced, with a
      // new empty list.
      Elements = elements ?? new List<PhraseDefinitionDTO>();
    }    
  }
}
