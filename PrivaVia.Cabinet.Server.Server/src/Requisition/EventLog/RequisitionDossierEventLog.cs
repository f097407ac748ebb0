/*
 * Base for event logs tied to a dossier node, whose optional id is kept in its own table joined to
 * the base row by RequisitionEventLogId.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;
using PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog;

[Relation("RequisitionDossierEventLog", BaseTypeRelationColumn = "RequisitionEventLogId")]
public abstract class RequisitionDossierEventLog : RequisitionEventLog
{
    public long? DossierNodeId { get; set; }

    public void PopulateDTO(RequisitionDossierLogMessageDTO eventLog)
    {
        // A missing DossierNodeId gives an empty DossierLink rather than null, so the DTO always
        // has a link object.
        eventLog.DossierLink = DossierNodeId.HasValue ? new DossierLink(DossierNodeId.Value) : new DossierLink();
        base.PopulateDTO(eventLog);
    }
}
