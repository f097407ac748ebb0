using PrivaVia.Database.Generic;
using PrivaVia.Core.DynamicData;
using PrivaVia.F2.Messages;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Core;
using PrivaVia.Product.F2.Common.Overview;
using PrivaVia.Cabinet.Server.Server.AccessRight;
using PrivaVia.Core.F2Settings;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Messages.Common.MessageHandler;
using PrivaVia.Cabinet.Messages;
using PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Cabinet.Server.PDocsHandling;
using PrivaVia.Cabinet.Server.Server.Document;
using PrivaVia.Cabinet.Server.Server.Document.FileManipulation;
using static PrivaVia.Core.EsdhRecordStatus;
using PrivaVia.Cabinet.Server.Server.Placeholder;
using PrivaVia.Product.F2.Common.RightsManagement;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Rebus;
using PrivaVia.Cabinet.Messages.Requisitions;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.External;
using PrivaVia.Cabinet.Messages.NetPosten;
using PrivaVia.F2.Messages.Requisitions;
using PrivaVia.Cabinet.Messages.Store;
using PrivaVia.Cabinet.Messages.ExternalEndpoints;
using PrivaVia.Logging;
using PrivaVia.Cabinet.Messages.OpenDistributedDossier;
using PrivaVia.Cabinet.Messages.OpenDistributedDossierDetail;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.RequisitionsNew;

namespace PrivaVia.Cabinet.Server.Server.Requisition;

/// <summary>
/// One row per type chosen for a requisition, linking the requisition to an enum type item.
/// </summary>
[Relation("RequisitionType")]
public class RequisitionType : IRequisitionType
{
    /// <summary>
    /// Id stays 0 until the row is created; Save relies on that to choose between insert and
    /// update.
    /// </summary>
    [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
    public long Id { get; protected set; }
    public long Requisition_Id { get; protected set; }
    public int EnumTypeItem_Id { get; protected set; }

    /// <summary>
    /// The parameterless constructor lets the mapper materialise rows.
    /// </summary>
    public RequisitionType()
    {}

    public RequisitionType(long requisition_Id, int enumTypeItem_Id)
    {
        Requisition_Id = requisition_Id;
        EnumTypeItem_Id = enumTypeItem_Id;
    }

    public RequisitionTypeDTO ToDTO()
    {
        return new RequisitionTypeDTO
        {
            Id = Id,
            Requisition_Id = Requisition_Id,
            EnumTypeItem_Id = EnumTypeItem_Id,
        };
    }
}
