/*
 * Batches several single-template import requests into one list.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class ImportCaseTemplatesArgs
    {
        public List<ImportCaseTemplateArgs> Items { get; set; }
    }
}
