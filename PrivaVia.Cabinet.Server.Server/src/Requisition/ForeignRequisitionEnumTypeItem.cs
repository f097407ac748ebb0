/*
 * Maps a row of the ForeignRequisitionEnumType table, which ties a requisition to an optional
 * foreign system item and a title for one enum type. The handler class reads and deletes these
 * rows filtered by requisition id and type. It also saves single rows by checking whether their Id
 * already exists. Unlike DistributedRequisitionHandler, it raises no domain events and takes no
 * locks.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Requisitions;

#pragma warning disable 1591

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    [RelationAttribute("ForeignRequisitionEnumType")]
    public class ForeignRequisitionEnumTypeItem : IForeignRequisitionEnumType
    {
        /// <summary>
        /// Auto-incremented by the database. A newly constructed item keeps the default 0 until it
        /// is stored, so Save looks up id 0 for it.
        /// </summary>
        [MappingAttribute(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement=true)]
        public long Id { get; protected set; }
        public long Requisition_Id { get; protected set; }
        public ForeignRequisitionEnumType Type { get; protected set; }
        public int? ForeignSystemEnumTypeItemId { get; protected set; }
        public string Title { get; protected set; }

        public ForeignRequisitionEnumTypeItem() { }

        public ForeignRequisitionEnumTypeItem(long requisition_Id, ForeignRequisitionEnumType type,
                                              int? foreignSystemEnumTypeItemId, string title)
        {
            Requisition_Id = requisition_Id;
            Type = type;
            ForeignSystemEnumTypeItemId = foreignSystemEnumTypeItemId;
            Title = title;
        }

        /// <summary>
        /// Copies only the foreign item id and the title; Id, Requisition_Id and Type are not
        /// carried over.
        /// </summary>
        public ForeignRequisitionEnumTypeDTO ToDTO()
        {
            var dto = new ForeignRequisitionEnumTypeDTO()
            {
                ForeignSystemEnumTypeItemId = ForeignSystemEnumTypeItemId,
                Title = Title
            };
            return dto;
        }
    }

    public class ForeignRequisitionEnumTypeItemHandler
    {
        private GenericHandler<ForeignRequisitionEnumTypeItem> Handler { get; set; }

        public ForeignRequisitionEnumTypeItemHandler()
        {
            this.Handler = new GenericHandler<ForeignRequisitionEnumTypeItem>();
        }

        public void Delete(long requisitionId, ForeignRequisitionEnumType type)
        {
            this.Handler.Delete("Requisition_Id = @param1 AND Type = @param2", new object[] { requisitionId, type });
        }

        public ForeignRequisitionEnumTypeItem GetNullable(long id)
        {
            return this.Handler.GetNullable(id);
        }

        public List<ForeignRequisitionEnumTypeItem> Read(long requisitionId, ForeignRequisitionEnumType type)
        {
            return this.Handler.Read("Requisition_Id = @param1 AND Type = @param2", new object[] { requisitionId, type });
        }

        private long Create(ForeignRequisitionEnumTypeItem enumType)
        {
            return (long)this.Handler.Create(enumType);
        }

        private void Update(ForeignRequisitionEnumTypeItem enumType)
        {
            this.Handler.Update(enumType);
        }

        /// <summary>
        /// The lookup takes no lock. Create returns the new key from the handler, but the shown
        /// code does not set enumType.Id to it.
        /// </summary>
        public long Save(ForeignRequisitionEnumTypeItem enumType)
        {
            var res = GetNullable(enumType.Id);

            if (res == null)
            {
                return this.Create(enumType);
            }
            else
            {
                Update(enumType);
                return enumType.Id;
            }
        }
    }
}
