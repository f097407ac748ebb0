/*
 * Reads and writes RequisitionType link rows through a GenericHandler, by row id or by requisition
 * id. The constructor captures the current user's info from the object container. Save chooses
 * between create and update from the row's Id and whether a row with that id can still be read.
 */
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Database.Generic;
using PrivaVia.F2.Messages;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Rebus;
using PrivaVia.Utility;
using PrivaVia.Castle;
using log4net;
using PrivaVia.Product.F2.Common.RequisitionsNew;
using System.ServiceModel;
using PrivaVia.Cabinet.Server.Server.EventLog;
using PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic;
using PrivaVia.Cabinet.Server.Server.Requisition.EventLog;
using PrivaVia.Cabinet.Server.Server.SecurityGroups.Utility;
using CuttingEdge.Conditions;
using Castle.Windsor;
using System.ServiceModel.Description;

namespace PrivaVia.Cabinet.Server.Server.Requisition;

public class RequisitionTypeHandler
{
    protected static readonly ILog logger = LogManager.GetLogger(typeof(RequisitionTypeHandler));

    protected EsdhUserInfo CurrentUser;

    protected GenericHandler<RequisitionType> Handler { get; set; }

    public RequisitionTypeHandler()
    {
        CurrentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
        Handler = new GenericHandler<RequisitionType>();
    }

    public List<RequisitionType> GetRequisitionTypesFromRequisitionId(long requisitionId)
    {
        // The requisition id is bound as the @requisitionId parameter, not spliced into the SQL
        // text.
        return Handler.Read("Requisition_Id = @requisitionId", new { requisitionId }, -1, nameof(RequisitionType.Requisition_Id));
    }

    public List<RequisitionType> GetRequisitionTypesFromRequisitionIds(List<long> requisitionIds)
    {
        // Null or empty input returns an empty list without calling the handler.
        if (requisitionIds == null || requisitionIds.Count == 0) return new List<RequisitionType>();
        return Handler.ReadFromIds(requisitionIds, nameof(RequisitionType.Requisition_Id), 10, nameof(RequisitionType.Requisition_Id));
    }

    public RequisitionType Get(long id)
    {
        return Handler.Get(id);
    }

    public void Delete(RequisitionType requisitionType)
    {
        Handler.Delete(requisitionType);
    }

    public void Delete(long requisitionId)
    {
        // Deletes every type row of the given requisition, not a single row by its own id. The
        // overload taking a RequisitionType removes just that row.
        Handler.Delete("Requisition_ID = @param1", requisitionId);
    }

    public long Create(RequisitionType requisitionType)
    {
        // Create's result is cast to long and taken as the new row id, which Save returns.
        return (long)Handler.Create(requisitionType);
    }

    public void Update(RequisitionType requisitionType)
    {
        Handler.Update(requisitionType);
    }

    /// <summary>
    /// Example: Id 0 creates a row and returns its new id. Id 7 with row 7 present updates it and
    /// returns 7. Id 7 with no row 7 creates a new row and returns that new id, not 7.
    /// </summary>
    public long Save(RequisitionType requisitionType)
    {
        long requisitionTypeId = requisitionType.Id;
        if (requisitionTypeId == 0)
            requisitionTypeId = Create(requisitionType);
        else
        {
            var v = Get(requisitionTypeId);
            // If a nonzero Id no longer has a row, the method falls back to Create instead of
            // attempting an update.
            if (requisitionTypeId != 0 && v != null)
                Update(requisitionType);
            else
                requisitionTypeId = Create(requisitionType);
        }
        return requisitionTypeId;
    }
}
