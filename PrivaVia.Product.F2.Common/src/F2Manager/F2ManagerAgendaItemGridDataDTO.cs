/*
 * Carries one agenda item row for a grid: its id, document number, title and position in the
 * sequence.
 */
namespace PrivaVia.Product.F2.Common.F2Manager
{
    public class F2ManagerAgendaItemGridDataDTO
    {
        public long Id { get; set; }
        public long DocumentNumber { get; set; }
        public string Title { get; set; }
        public int SequenceNumber { get; set; }
    }
}
