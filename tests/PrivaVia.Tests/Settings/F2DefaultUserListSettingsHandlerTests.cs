/*
 * Records the SQL that a settings administrator's refetch issues, and checks that exactly one
 * statement runs. That statement filters on the template and carries staff 12 and template 4 as
 * parameters.
 */
using PrivaVia.Cabinet.Server.Server.DefaultUserSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Tests.Database;
using Xunit;

namespace PrivaVia.Tests.Settings
{
    // The list settings of a default user settings template, as an administrator refetches them from a staff member.
    public class F2DefaultUserListSettingsHandlerTests
    {
        [Fact]
        public void A_refetch_updates_the_list_rows_of_the_given_template()
        {
            // The privilege check grants only SettingsAdministrator, so this user is an
            // administrator of settings and nothing else.
            var admin = new EsdhUserInfo(new EsdhUserInfo { StaffId = 7 }, (u, privilege) => privilege == RolePrivilege.PrivilegeTypeType.SettingsAdministrator);
            using (var recorder = new StatementRecorder())
            {
                // Staff 12 and template 4, as the asserted parameter list shows.
                new F2DefaultUserListSettingsHandler(admin).RefetchListSettingsFromUser(12, 4);

                // Single fails unless exactly one statement was recorded, and it returns that
                // statement.
                var sql = Assert.Single(recorder.Statements);
                Assert.Contains("F2DefaultUserListSettings.F2UserDefaultSettingsId = @defaultSettingsId", sql);
                Assert.EndsWith("@staffId : Int32 = 12; @defaultSettingsId : Int32 = 4", sql);
            }
        }
    }
}
