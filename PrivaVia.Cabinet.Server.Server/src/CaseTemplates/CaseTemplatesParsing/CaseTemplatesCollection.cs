/*
 * Holds one file's parsed templates, mapping each template title to its item definitions.
 */
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates.CaseTemplatesParsing;

public class CaseTemplatesCollection
{
    public Dictionary<string, List<CaseTemplateItemDefinition>> CaseTemplates { get; set; }

    public CaseTemplatesCollection()
    {
        CaseTemplates = new();
    }
}
