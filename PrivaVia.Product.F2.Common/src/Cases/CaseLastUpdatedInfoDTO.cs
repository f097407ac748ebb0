/*
 * Returns update times; the case time may be null, but the folders time cannot be.
 */
using System;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class CaseLastUpdatedInfoDTO
    {
        public DateTime? CaseLastUpdated { get; set; }
        public DateTime CaseFoldersLastUpdated { get; set; }
    }
}
