using PrivaVia.Utility;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server
{
    /// <summary>
    /// Raised when a party on a case changes; UpdateCase tells handlers whether the case itself
    /// should be updated.
    /// </summary>
    public class CasePartyChangedDomainEvent : IDomainEvent
    {
        /// <summary>
        /// Id of the case
        /// </summary>
        public long NodeId { get; set; }
        /// <summary>
        /// User
        /// </summary>
        public EsdhUserInfo UserInfo { get; set; }
        /// <summary>
        /// Bool to check if the event is going to update the case
        /// </summary>
        public bool UpdateCase { get; set; }


        public CasePartyChangedDomainEvent(EsdhUserInfo uinf, long nodeId, bool updateCase)
        {
            this.NodeId = nodeId;
            this.UserInfo = uinf;
            this.UpdateCase = updateCase;
        }
    }
}
