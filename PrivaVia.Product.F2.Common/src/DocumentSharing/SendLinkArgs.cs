/*
 * Arguments shared by every kind of link sending. Subclasses fix LinkType. SelectedUsers starts as
 * an empty list rather than null.
 */
using PrivaVia.Product.F2.Common.CShare;
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.DocumentSharing
{
    public abstract class SendLinkArgs
    {
        public abstract LinkTypeEnum LinkType { get; }

        public long DossierNodeId { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public bool SendingMail { get; set; }
        public List<EsdhParty> SelectedUsers { get; set; } = new List<EsdhParty>();
    }
}
