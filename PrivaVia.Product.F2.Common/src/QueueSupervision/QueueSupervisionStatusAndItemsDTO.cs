/*
 * Queue supervision answer: a warning flag plus the rows; Items starts as an empty list, not null.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.QueueSupervision
{
    public class QueueSupervisionStatusAndItemsDTO
    {
        public bool WarnUser { get; set; }
        public List<QueueSupervisionItemDTO> Items { get; set; }
        public QueueSupervisionStatusAndItemsDTO()
        {
            Items = new List<QueueSupervisionItemDTO>();
        }
    }
}
