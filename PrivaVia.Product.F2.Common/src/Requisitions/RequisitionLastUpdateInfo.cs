/*
 * Records a requisition's id and when and by whom it was last updated.
 */
using System;

namespace PrivaVia.Product.F2.Common.Requisitions {
    public class RequisitionLastUpdateInfo {
        public long Id { get; set; }
        public DateTime LastUpdated { get; set; }
        public string LastUpdatedByUserName { get; set; }
    }
}
