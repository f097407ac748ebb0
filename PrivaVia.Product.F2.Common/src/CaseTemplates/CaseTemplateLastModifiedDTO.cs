/*
 * Returns a single last-modified timestamp for case templates.
 */
using System;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CaseTemplateLastModifiedDTO
    {
        public DateTime LastModified { get; set; }
    }
}
