/*
 * Batches several single-template export requests into one list.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class ExportCaseTemplatesArgs
    {
        public List<ExportCaseTemplateArgs> Items { get; set; }
    }
}
