using System;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Tests.Database;
using Xunit;

namespace PrivaVia.Tests.CabinetServer.Settings
{
    public class F2UserListSettingsHandlerTests
    {
        // A layout saved for all users is stored without a staff id: the row it updates is the shared one of that list,
        // not the saving user's own (the statements are recorded, not run: no SQL Server here).
        [Fact]
        public void A_layout_saved_for_all_users_looks_up_the_shared_row_of_its_list()
        {
            using (var recorder = new StatementRecorder())
            {
                var handler = new F2UserListSettingsHandler(new EsdhUserInfo { StaffId = 7 });
                Assert.ThrowsAny<Exception>(() => handler.SaveListSettingsForAllUsers(new[] { new F2UserListSettingsDTO { ListId = "List_42" } }));

                Assert.Contains("staffId is null and listId = @listId", recorder.Statements[0]);
                Assert.DoesNotContain("@staffId", recorder.Statements[0]);
            }
        }
    }
}
