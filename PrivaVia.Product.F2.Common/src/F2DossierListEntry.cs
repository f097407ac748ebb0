using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// One dossier of a search list: its node and the dates the list is sorted by.
    /// </summary>
    [Serializable()]
    public class F2DossierListEntry
    {
        public long NodeId { get; set; }
        public DateTime ListDate { get; set; }
        public DateTime LastModified { get; set; }
    }
}
