using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Database.Generic;
using PrivaVia.Castle;
using System.Collections.Generic;
using PrivaVia.Database;
using System;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    /// <summary>
    /// Class representing an additional recipient of a requisition.
    /// </summary>
    [Relation("RequisitionAdditionalRecipient")]
    public class RequisitionAdditionalRecipient
    {
        /// <summary>
        /// (PK) Property which identifies the created entry in the database. 
        /// </summary>
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        /// <summary>
        /// The id of the requisition
        /// </summary>
        public long Requisition_Id { get; protected set; }
        /// <summary>
        /// The id of the document
        /// </summary>
        public int DocId { get; protected set; }
        /// <summary>
        /// The id of the actor
        /// </summary>
        public Nullable<Int32> MembershipId { get; protected set; }

        /// <summary>
        /// Default constructor that creates empty requisition additional recipient object 
        /// </summary>
        public RequisitionAdditionalRecipient() { }

        /// <summary>
        /// Constructor that inits all properties 
        /// </summary>
        /// <param name="requisitionId">See <see cref="Requisition_Id"/></param>
        /// <param name="docId">See <see cref="DocId"/></param>
        /// <param name="membershipId">See <see cref="MembershipId"/></param>
        public RequisitionAdditionalRecipient(long requisitionId, int docId, Nullable<Int32> membershipId)
        {
            // Id is left at 0 so that the first Save inserts this recipient instead of updating
            // it.
            this.Requisition_Id = requisitionId;
            this.DocId = docId;
            this.MembershipId = membershipId;
        }
    }


    /// <summary>
    /// Class handling interactions with the database and requisition additionalRecipient
    /// </summary>
    internal class RequisitionAdditionalRecipientHandler
    {
        /// <summary>
        /// See <see cref="PrivaVia.Product.F2.Common.EsdhUserInfo"/>
        /// </summary>
        protected EsdhUserInfo CurrentUser;
        /// <summary>
        /// See <see cref="GenericHandler{TGen}"/>
        /// </summary>
        protected GenericHandler<RequisitionAdditionalRecipient> Handler { get; set; }

        /// <summary>
        /// Default constructor which creates a Handler
        /// </summary>
        public RequisitionAdditionalRecipientHandler()
        {
            // The current user is resolved through the Castle.Windsor container once, at
            // construction, and is not refreshed afterwards.
            CurrentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            Handler = new GenericHandler<RequisitionAdditionalRecipient>();
        }

        /// <summary>
        /// Deletes one requisition additional recipient from the database
        /// </summary>
        public void Delete(RequisitionAdditionalRecipient additionalRecipient)
        {
            Handler.Delete(additionalRecipient);
        }

        /// <summary>
        /// Deletes all requisition additionalRecipient based on a requisition id from the database
        /// </summary>
        public void Delete(long requisitionId)
        {
            // This uses the positional @param1 overload, which Read also uses, instead of the
            // named-dictionary overload in the actor handler; both filter on Requisition_Id.
            Handler.Delete("Requisition_Id = @param1", requisitionId);
        }

        /// <summary>
        /// Creates a database entry from a requisition additional recipient object
        /// </summary>
        private long Create(RequisitionAdditionalRecipient additionalRecipient)
        {
            // The boxed key from Create must be a long, or this cast throws; the value is what
            // Save returns for new rows.
            return (long)Handler.Create(additionalRecipient);
        }

        /// <summary>
        /// Gets a specific additional recipient out of the database based on the id
        /// </summary>
        public RequisitionAdditionalRecipient Get(long id)
        {
            return Handler.Get(id);
        }

        /// <summary>
        /// Gets a list of requisition additionalRecipient from the database based on a list of requisition ids
        /// </summary>
        public List<RequisitionAdditionalRecipient> Get(List<long> requisitionIds)
        {
            // Lookups run in batches of 10 ids and the rows are ordered by Requisition_Id; for 12
            // ids there are two batches, 10 and 2.
            return Handler.ReadFromIds(requisitionIds, "Requisition_Id", 10, "Requisition_Id");
        }

        /// <summary>
        /// Reads all the additionalRecipient associated with the given requisition out of the database
        /// </summary>
        /// <param name="requisitionId">The id of the requisition</param>
        public List<RequisitionAdditionalRecipient> ReadAll(long requisitionId)
        {
            return Handler.Read("Requisition_Id = @param1", requisitionId);
        }

        /// <summary>
        /// Saves or updates a requisition additional recipient
        /// </summary>
        /// <remarks>
        /// If the id is not set, creates a new database entry, otherise updates it.
        /// </remarks>
        public long Save(RequisitionAdditionalRecipient additionalRecipient)
        {
            // An Id of 0 means the row has never been stored, since the id column is
            // auto-increment and never yields 0 for a stored row.
            var id = additionalRecipient.Id;
            if (id == 0)
                id = Create(additionalRecipient);
            else
                Update(additionalRecipient);
            // Callers get the database key for inserts and the unchanged Id for updates.
            return id;
        }

        /// <summary>
        /// Saves a list of requisition additionalRecipient
        /// </summary>
        /// <remarks>
        /// Delete all existing entries for the requisition id and create as many new entries as the length of the list. 
        /// </remarks>
        public void Save(long requisitionId, List<RequisitionAdditionalRecipient> additionalRecipient)
        {
            // All stored recipients for the requisition are removed first, which makes this a
            // replace, not a merge. An empty list clears the recipients.
            Delete(requisitionId);
            // Every recipient is inserted as a new row, whether or not it already has an Id. Each
            // item's own Requisition_Id is used as stored, not requisitionId.
            additionalRecipient.ForEach(ar => Create(ar));
        }

        /// <summary>
        /// This is only reached through Save when Id is non-zero, so the row is matched by its
        /// primary key.
        /// </summary>
        private void Update(RequisitionAdditionalRecipient additionalRecipient)
        {
            Handler.Update(additionalRecipient);
        }
    }
}
