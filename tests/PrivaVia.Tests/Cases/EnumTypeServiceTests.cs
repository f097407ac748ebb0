/*
 * Checks that renaming an enum type needs the value-list administrator privilege, and that a user
 * without it is refused before any statement reaches the database.
 */
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Tests.Database;
using PrivaVia.Tests.Parties;
using Xunit;

namespace PrivaVia.Tests.Cases
{
    public class EnumTypeServiceTests
    {
        [Fact]
        public void Only_a_value_list_administrator_renames_an_enum_type()
        {
            // Signs in a party test user that lacks the privilege.
            PartyTestUser.SignIn(3);
            using (var recorder = new StatementRecorder())
            {
                Assert.Throws<MissingPrivilegeException>(() => new EnumTypeService(new LicenseService()).RenameEnumType(new RenameEnumTypeArgs { EnumTypeId = "DecisionCode", EnumTypeName = "Decisions" }));
                // No statement was recorded, so the privilege check happens before any database
                // work.
                Assert.Empty(recorder.Statements);
            }
        }
    }
}
