/*
 * Wraps a GenericHandler over Contributor rows to read, create, update and delete the contributors
 * of requisitions. Save picks an insert or an update by Id. The list overload of Save syncs a
 * requisition's stored rows to a given list: it first deletes the stored rows missing from the
 * list, then saves each listed contributor.
 */
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    class ContributorHandler
    {
        protected EsdhUserInfo CurrentUser;
        protected GenericHandler<Contributor> Handler { get; set; }

        public ContributorHandler()
        {
            CurrentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            Handler = new GenericHandler<Contributor>();
        }

        public void Delete(Contributor contributor)
        {
            Handler.Delete(contributor);
        }

        public void Delete(long requisitionId)
        {
            Handler.Delete("Requisition_Id = @param1", requisitionId);
        }

        private long Create(Contributor contributor)
        {
            return (long)Handler.Create(contributor);
        }

        public Contributor Get(long id)
        {
            return Handler.Get(id, false);
        }

        public List<Contributor> Get(List<long> requisitionIds)
        {
            // Matches rows whose Requisition_Id is in the list, so the ids passed here are
            // requisition ids, not contributor ids.
            return Handler.ReadFromIds(requisitionIds, "Requisition_Id", 10, "Requisition_Id", null);
        }

        public List<Contributor> ReadAll(long requisitionId)
        {
            return Handler.Read("Requisition_Id = @param1", requisitionId);
        }

        public long Save(Contributor contributor)
        {
            // Id 0 marks a contributor not yet stored: it is inserted and the new key is returned;
            // otherwise the row is updated and its existing Id is returned.
            long id = contributor.Id;
            if (id == 0)
                id = Create(contributor);
            else
                Update(contributor);
            return id;
        }

        /// <summary>
        /// Replaces the whole set: existing rows that are not in the list are deleted, and the
        /// listed contributors are then created or updated.
        /// </summary>
        public void Save(long requisitionId, List<Contributor> contributors)
        {
            // New contributors add 0 to this list, which matches no stored row, so only the Ids of
            // already stored contributors keep existing rows from deletion.
            List<long> ids = contributors.ConvertAll(c => c.Id);
            ReadAll(requisitionId).ForEach(e => { if (!ids.Contains(e.Id)) Delete(e); });
            contributors.ForEach(c => Save(c));
        }

        private void Update(Contributor contributor)
        {
            Handler.Update(contributor);
        }
    }
}
