/*
 * Lists dossier node ids paired with the last-update time of their approval process; the wrapper's
 * constructor does not create the list, so it stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    public class ApprovalProcessesLastUpdatedDTO
    {
        public List<ApprovalProcessLastUpdatedDTO> ApprovalProcessesLastUpdated { get; set; }

        public ApprovalProcessesLastUpdatedDTO()
        {
            
        }
    }

    public class ApprovalProcessLastUpdatedDTO
    {
        public long DossierNodeId { get; set; }

        public DateTime LastUpdated { get; set; }

        public ApprovalProcessLastUpdatedDTO()
        {
            
        }
    }
}
