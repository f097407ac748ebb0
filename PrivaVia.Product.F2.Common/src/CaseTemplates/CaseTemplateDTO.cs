/*
 * Carries a case template's id, title, attached units and typed items; the constructor starts the
 * item list empty, while Units stays null until a caller sets it.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CaseTemplateDTO
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public List<CaseTemplateAttachedUnitItem> Units { get; set; }
        public List<CaseTemplateItemDTO> CaseTemplateItems { get; set; }
        public CaseTemplateDTO()
        {
            CaseTemplateItems = new List<CaseTemplateItemDTO>();
        }
    }
}
