using PrivaVia.Cabinet.Server.Server.DefaultUserSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Tests.Database;
using Xunit;

namespace PrivaVia.Tests.Settings
{
    // The role types that pick a default user settings template, as the settings administration saves them.
    public class F2UserDefaultSettingRoletypesHandlerTests
    {
        [Fact]
        public void A_user_without_the_settings_privilege_deletes_no_role_type()
        {
            var user = new EsdhUserInfo { StaffId = 7 };
            using (var recorder = new StatementRecorder())
            {
                Assert.Throws<MissingPrivilegeException>(() => new F2UserDefaultSettingRoletypesHandler(user).DeleteDefaultUserSettingRoleTypeById(3));
                Assert.Empty(recorder.Statements);
            }
        }
    }
}
