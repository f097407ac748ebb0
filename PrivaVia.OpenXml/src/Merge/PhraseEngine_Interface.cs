/*
 * Declares contracts for phrase replacement: a provider supplies a phrase definition's bytes by
 * name plus before and after hooks, and an engine looks up definitions by name and variant keys
 * and replaces phrases in a document part or XML string.
 */
using DocumentFormat.OpenXml.Packaging;
using System.Collections.Generic;

namespace PrivaVia.OpenXml.Merge
{
  public interface IPhraseContentProvider
  {
    byte[] GetPhraseDefinitionContent(string phraseName);

    void BeforeReplacingPhrases();

    void AfterReplacingPhrases();
  }

  public interface IPhraseEngine
  {
    PhraseRepositoryLookupResult GetPhraseDefinition(string phraseName, IEnumerable<string> phraseVariantKeys);

    void BeforeReplacingPhrases(MainDocumentPart targetDocument);

    void AfterReplacingPhrases(MainDocumentPart targetDocument);

    ReplacePhrasesResult ReplacePhrasesInDOM(OpenXmlPart documentPart, IEnumerable<string> phraseVariantKeys, bool replaceSignatures);

    ReplacePhrasesResult ReplacePhrasesInXml(string xml, OpenXmlPart containingDocumentPart, IEnumerable<string> phraseVariantKeys, bool replaceSignatures);
  }
}
