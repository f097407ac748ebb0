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
    /// Class representing a general actor in a requisition. 
    /// Shouldn't be used directly and only serves as a base for more specific requisition actor classes
    /// </summary>
    public abstract class RequisitionActor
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
        /// Default constructor that creates empty requisition actor object 
        /// </summary>
        public RequisitionActor() { }

        /// <summary>
        /// Constructor that inits all properties 
        /// </summary>
        /// <param name="requisitionId">See <see cref="Requisition_Id"/></param>
        /// <param name="docId">See <see cref="DocId"/></param>
        /// <param name="membershipId">See <see cref="MembershipId"/></param>
        public RequisitionActor(long requisitionId, int docId, Nullable<Int32> membershipId)
        {
            // Only the foreign keys are set here; Id stays 0, so Save treats a newly constructed
            // actor as a new row and inserts it.
            this.Requisition_Id = requisitionId;
            this.DocId = docId;
            this.MembershipId = membershipId;
        }
    }


    /// <summary>
    /// Class handling interactions with the database and requisition actors (primarily author and approvers)
    /// </summary>
    public class RequisitionActorHandler<T> where T : RequisitionActor, new()
    {
        /// <summary>
        /// See <see cref="PrivaVia.Product.F2.Common.EsdhUserInfo"/>
        /// </summary>
        protected EsdhUserInfo CurrentUser;
        /// <summary>
        /// See <see cref="GenericHandler{TGen}"/>
        /// </summary>
        protected GenericHandler<T> Handler { get; set; }

        /// <summary>
        /// Default constructor which creates a Handler
        /// </summary>
        public RequisitionActorHandler()
        {
            // The current user is captured once, when the handler is built, so a handler kept
            // beyond one user's context keeps the first user's info.
            CurrentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            Handler = new GenericHandler<T>();
        }

        /// <summary>
        /// Deletes one requisition actor from the database
        /// </summary>
        public void Delete(T requisitionActor)
        {
            Handler.Delete(requisitionActor);
        }

        /// <summary>
        /// Deletes all requisition actor based on a requisition id from the database
        /// </summary>
        public void Delete(long requisitionId)
        {
            // Removes every actor row for the requisition in one statement; nothing is read first,
            // so a requisition with no actors is simply a no-op.
            Handler.Delete("Requisition_Id = @requisitionId", new Dictionary<string, object> { { "@requisitionId", requisitionId } });
        }

        /// <summary>
        /// Creates a database entry from a requisition actor object
        /// </summary>
        private long Create(T requisitionActor)
        {
            // The cast assumes Handler.Create returns the auto-increment key boxed as a long; any
            // other boxed type throws InvalidCastException here.
            return (long)Handler.Create(requisitionActor);
        }

        /// <summary>
        /// Gets a specific actor out of the database based on the id
        /// </summary>
        public T Get(long id)
        {
            return Handler.Get(id);
        }

        /// <summary>
        /// Gets a list of requisition actors from the database based on a list of requisition ids
        /// </summary>
        public List<T> Get(List<long> requisitionIds)
        {
            // The ids are looked up in batches of 10; with 25 ids that gives three batches (10, 10
            // and 5), and the result is ordered by Requisition_Id.
            return Handler.ReadFromIds(requisitionIds, "Requisition_Id", 10, "Requisition_Id");
        }

        /// <summary>
        /// Reads all the actors associated with the given requisition out of the database
        /// </summary>
        /// <param name="requisitionId">The id of the requisition</param>
        public List<T> Read(long requisitionId)
        {
            return Handler.Read("Requisition_Id = @param1", requisitionId);
        }

        /// <summary>
        /// Saves or updates a requisition actor
        /// </summary>
        /// <remarks>
        /// If the id is not set, creates a new database entry, otherise updates it.
        /// </remarks>
        public long Save(T requisitionActor)
        {
            // Id 0 is the "not yet stored" marker, because the database assigns ids through
            // auto-increment.
            var id = requisitionActor.Id;
            if (id == 0)
                id = Create(requisitionActor);
            else
                Update(requisitionActor);
            // For a new row this is the key the database just assigned; for an existing row it is
            // the Id the caller passed in.
            return id;
        }

        /// <summary>
        /// Saves a list of requisition actors
        /// </summary>
        /// <remarks>
        /// Delete all existing entries for the requisition id and create as many new entries as the length of the list. 
        /// </remarks>
        public void Save(long requisitionId, List<T> requisitionActors)
        {
            // The delete runs before any save, so the list fully replaces what is stored. An empty
            // list leaves the requisition with no actors.
            Delete(requisitionId);
            // Every item is created as a new row after the delete above, whether or not it
            // already has an Id. Items are not checked against requisitionId.
            requisitionActors.ForEach(c => Create(c));
        }

        private void Update(T requisitionActor)
        {
            Handler.Update(requisitionActor);
        }
    }
}
