/*
 * Holds document search rows, starting with an empty list, plus a flag for exceeding the maximum
 * search size.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Documents
{
    public class DocumentsSearchDTO
    {
        public List<DocumentSearchDTO> Items { get; set; }
        public bool MaxSearchExceed { get; set; }

        public DocumentsSearchDTO()
        {
            Items = new List<DocumentSearchDTO>();
        }
    }
}
