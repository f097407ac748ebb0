/*
 * Saves changes to an existing membership object. Update returns the generic handler's boolean
 * result unchanged.
 */
using System.Data.Common;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Members;

namespace PrivaVia.Cabinet.Server.Server.Members
{
    public class MembershipHandler
    {
        private GenericHandler<MembershipObject> Handler { get; } = new GenericHandler<MembershipObject>();

        public bool Update(MembershipObject membership)
        {
            return Handler.Update(membership);
        }
    }
}
