/*
 * Request data for creating or editing a template design, with attached units given as strings and
 * a Confirmed flag taken from IUserConfirmationArgs.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CaseTemplateDesignArgs : IUserConfirmationArgs
    {
        public bool CreateNew { get; set; }
        public int? Id { get; set; }
        public string Title { get; set; }
        public List<string> AttachedUnits { get; set; }
        public List<CaseTemplateDesignItemArgs> CaseTemplateItems { get; set; }
        public bool Confirmed { get; set; }
    }
}
