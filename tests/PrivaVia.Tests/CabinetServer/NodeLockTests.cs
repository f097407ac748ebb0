using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.NodeLock;
using Xunit;

namespace PrivaVia.Tests.CabinetServer
{
    public class NodeLockTests
    {
        // Only administrators and the system user lock nodes, and only they unlock them: an ordinary user is refused
        // before the database is asked to remove the lock.
        [Fact]
        public void An_ordinary_user_may_not_unlock_a_node()
        {
            using (new CurrentUserImpersonator(new EsdhUserInfo { StaffId = 7 }))
                Assert.Throws<AccessDeniedException>(() => new NodeLockService().UnlockNode(new UnlockNodeArgs(5)));
        }
    }
}
