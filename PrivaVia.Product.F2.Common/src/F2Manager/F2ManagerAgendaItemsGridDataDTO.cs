/*
 * Wraps an array of agenda item rows so that a grid receives them together.
 */
namespace PrivaVia.Product.F2.Common.F2Manager
{
    public class F2ManagerAgendaItemsGridDataDTO
    {
        public F2ManagerAgendaItemGridDataDTO[] Items { get; set; }
    }
}
