/*
 * One description template: name, title and content text.
 */
namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class RequisitionDescriptionTemplateDTO
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
    }
}
