/*
 * Maps rows of the ForeignRequisitionParty table to party objects and stores them through a
 * generic handler. Parties are read and deleted in bulk by requisition id, while Save inserts or
 * updates one party, deciding by whether a row with its id already exists.
 */
using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Requisitions;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    /// <summary>
    /// A party named on a foreign requisition, stored per requisition.
    /// </summary>
    [RelationAttribute("ForeignRequisitionParty")]
    public class ForeignRequisitionParty : IForeignRequisitionParty
    {
        /// <summary>
        /// The database generates the id on insert, so a party built with the three-argument
        /// constructor keeps the default 0 until it is created.
        /// </summary>
        [MappingAttribute(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public long Requisition_Id { get; protected set; }
        public string Name { get; protected set; }
        public string EMail { get; protected set; }

        public ForeignRequisitionParty() { }

        /// <summary>
        /// The requisition id given here is the value that Read and Delete filter on.
        /// </summary>
        public ForeignRequisitionParty(long requisition_Id, string name, string email)
        {
            Requisition_Id = requisition_Id;
            Name = name;
            EMail = email;
        }


        /// <summary>
        /// Only name and e-mail are copied, so the DTO carries neither the row id nor the
        /// requisition id.
        /// </summary>
        public ForeignRequisitionPartyDTO ToDTO()
        {
            var dto = new ForeignRequisitionPartyDTO()
            {
                Name = Name,
                EMail = EMail
            };
            return dto;
        }

    }

    public class ForeignRequisitionPartyHandler
    {
        private GenericHandler<ForeignRequisitionParty> Handler { get; set; }

        public ForeignRequisitionPartyHandler()
        {
            this.Handler = new GenericHandler<ForeignRequisitionParty>();
        }

        public void Delete(long requisitionId)
        {
            // Removes all parties of the requisition at once.
            this.Handler.Delete("Requisition_Id = @param1", new object[] { requisitionId });
        }

        public ForeignRequisitionParty GetNullable(long id)
        {
            return this.Handler.GetNullable(id);
        }

        public List<ForeignRequisitionParty> Read(long requisitionId)
        {
            return this.Handler.Read("Requisition_Id = @param1", new object[] { requisitionId });
        }
        private long Create(ForeignRequisitionParty p)
        {
            return (long)this.Handler.Create(p);
        }

        private void Update(ForeignRequisitionParty p)
        {
            this.Handler.Update(p);
        }

        /// <summary>
        /// Creates the party when no row exists for its id. Otherwise it updates the row and
        /// returns the existing id.
        /// </summary>
        public long Save(ForeignRequisitionParty p)
        {
            // Unlike DistributedRequisitionHandler.Save, this lookup is made without a lock.
            var res = GetNullable(p.Id);

            if (res == null)
            {
                return this.Create(p);
            }
            else
            {
                Update(p);
                return p.Id;
            }
        }


    }
}
