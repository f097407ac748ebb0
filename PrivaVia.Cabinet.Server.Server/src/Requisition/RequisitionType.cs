/*
 * Database row linking one requisition to one enum type item, mapped to the RequisitionType table
 * with an auto-increment id. Setters are protected, so outside code sets the link only through the
 * two-argument constructor. ToDTO copies the three columns into a RequisitionTypeDTO.
 */
using PrivaVia.Database.Generic;
using PrivaVia.F2.Messages;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Castle;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Rebus;
using PrivaVia.Linq;
using PrivaVia.Logging;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.RequisitionsNew;

namespace PrivaVia.Cabinet.Server.Server.Requisition;

[Relation("RequisitionType")]
public class RequisitionType : IRequisitionType
{
    /// <summary>
    /// Id stays 0 until the row is created. RequisitionTypeHandler.Save uses that 0 to choose
    /// create over update.
    /// </summary>
    [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
    public long Id { get; protected set; }
    public long Requisition_Id { get; protected set; }
    public int EnumTypeItem_Id { get; protected set; }

    /// <summary>
    /// Leaves Id and both foreign keys at 0.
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
