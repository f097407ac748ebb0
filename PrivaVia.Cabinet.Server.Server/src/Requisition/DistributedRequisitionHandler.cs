/*
 * Stores, reads and deletes distributed requisition rows through a generic handler, and raises a
 * domain event after each create, update or delete. The user named in those events is read once in
 * the constructor and reused by every later call on the same instance. Save chooses between the
 * private Create and Update by first looking up the id with a lock. The change-pending check skips
 * the handler and runs its own SQL join against the Requisition table.
 */
using System;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Cabinet.Server.Server.Requisition.DomainEvents;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    public class DistributedRequisitionHandler
    {
        /// <summary>
        /// Set in the constructor and stamped on every domain event this instance raises.
        /// </summary>
        protected EsdhUserInfo CurrentUser { get; set; }
        protected GenericHandler<DistributedRequisition> Handler { get; set; }
        public DistributedRequisitionHandler()
        {
            // The user is resolved once here, so an instance should be created in the context
            // whose user the events should name.
            this.CurrentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            this.Handler = new GenericHandler<DistributedRequisition>();
        }

        public void Delete(DistributedRequisition req)
        {
            // The event is raised only after the delete returns; if the delete throws, no event is
            // raised.
            this.Handler.Delete(req);

            PrivaVia.Utility.DomainEvents.Raise(new RequisitionDeletedDomainEvent(this.CurrentUser, req));
        }

        public DistributedRequisition Get(long id)
        {
            return this.Handler.Get(id);
        }

        public DistributedRequisition GetNullable(long id, bool useLock)
        {
            return this.Handler.GetNullable(id, useLock);
        }

        public DistributedRequisition GetByDossierId(long nodeId, bool useLock)
        {
            // The read waits for the lock without a timeout. If several rows share the
            // node id, only the first one read is returned. Null is returned when there is none.
            var requisitionLst = this.Handler.Read("NodeId = @nodeId", new { nodeId }, 0, null, useLock: useLock);

            var res = requisitionLst.FirstOrDefault();

            return res;
        }

        /// <summary>
        /// Only rows typed Incoming match. If several share the number, the first one read is
        /// returned, and null is returned when there is none. Unlike the reads above, no lock flag
        /// is passed.
        /// </summary>
        public DistributedRequisition GetIncomingDistributedRequisitionByRequisitionNumber(long requsitionNumber)
        {
            var requisitionLst = Handler.Read("RequisitionNumber = @number AND DistributedRequisitionType = @type", new
            {
                number = requsitionNumber,
                type = (int)DistributedRequisitionType.Incoming,
            });

            var requisition = requisitionLst.FirstOrDefault();

            return requisition;
        }


        /// <summary>
        /// Reads the flag and timestamp for one requisition by joining its DistributedRequisition
        /// row to its Requisition row. Null is returned when no joined row exists.
        /// </summary>
        public DistributedRequisitionChangePendingDTO GetDistributedRequisitionChangePending(long id)
        {
            DBHandler dbh = new DBHandler();
            string query = @"
select ChangePending, LastUpdatedDateTime 
from DistributedRequisition 
join Requisition on id = Requisition_Id
where Requisition_Id = @id";

            var requisitions = dbh.Command(query)
                                  .Parameter("@id", id)
                                  .Read(row => new DistributedRequisitionChangePendingDTO
                                  {
                                      ChangePending = (bool)row["ChangePending"],
                                      LastUpdated = (DateTime)row["LastUpdatedDateTime"]
                                  });

            var requisition = requisitions.FirstOrDefault();

            return requisition;
        }

        private long Create(DistributedRequisition req)
        {
            // The key returned by the handler is cast to long. The created event is raised only
            // after the insert succeeds.
            long id = (long)this.Handler.Create(req);
            PrivaVia.Utility.DomainEvents.Raise(new RequisitionCreatedDomainEvent(this.CurrentUser, req));
            return id;
        }

        private void Update(DistributedRequisition req)
        {
            this.Handler.Update(req);
            PrivaVia.Utility.DomainEvents.Raise(new RequisitionUpdatedDomainEvent(this.CurrentUser, req));
        }

        /// <summary>
        /// Upsert keyed on req.Id. The lookup locks the row when it exists, and the fetched copy is
        /// only tested for null, while req itself is what gets written. If no row has req.Id,
        /// Create inserts req and its new key is returned; otherwise Update writes req and req.Id
        /// is returned unchanged.
        /// </summary>
        public long Save(DistributedRequisition req)
        {
            var res = GetNullable(req.Id, true);

            if (res == null)
            {
                return this.Create(req);
            }
            else
            {
                Update(req);
                return req.Id;
            }
        }
    }
}
