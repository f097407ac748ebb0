/*
 * Direction of a distributed requisition and small contracts for requisition args; the two update
 * contracts share a CanUpdate signature that takes the requisition and whether its dossier is
 * locked, and returns a CanResult.
 */
using PrivaVia.F2;
using PrivaVia.Functional;
using PrivaVia.Utility;
using System;

namespace PrivaVia.Product.F2.Common.Requisitions {
    public enum DistributedRequisitionType {
        Outgoing,
        Incoming
    }

    public interface ICreateRequisitionArgs {
        long DossierNodeId { get; set; }
    }

    public interface IExecuteUpdateRequisitionArgs {
        CanResult CanUpdate(IRequisition req, bool dossierIsLocked);
    }

    public interface IInternalDeadlineUpdateArgs {
        long RequisitionId { get; }
        DateTime? InternalDeadline { get; }
        CanResult CanUpdate(IRequisition req, bool dossierIsLocked);
    }
}
