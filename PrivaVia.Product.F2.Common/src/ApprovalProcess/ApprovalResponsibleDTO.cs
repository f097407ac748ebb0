/*
 * The responsible actor of an approval process, adding subscribed actions, which carry no
 * ProtoMember and so stay outside the protobuf contract.
 */
using System;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    [Serializable]
    [ProtoContract]
    public class ApprovalResponsibleDTO : ApprovalActorDTO
    {
        public SubscribedToApprovalProcessActions SubscribedToActions { get; set; }

        public ApprovalResponsibleDTO()
        {
        }
    }
}
