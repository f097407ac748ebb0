/*
 * Wraps a list of description templates.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class RequisitionDescriptionTemplatesDTO
    {
        public List<RequisitionDescriptionTemplateDTO> Templates { get; set; }
    }
}
