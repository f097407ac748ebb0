/*
 * Checks that three constructors and factories refuse bad arguments with the matching exception
 * type and the parameter's name. A null id gives ArgumentNullException, a whitespace-only e-mail
 * ArgumentException, and a node id of zero ArgumentOutOfRangeException.
 */
using PrivaVia.Cabinet.Server.Server.FieldData;
using PrivaVia.Cabinet.Server.Server.M4Mail;
using PrivaVia.F2.BOMConnector.BOMAPI;
using PrivaVia.Product.F2.Common.BOM;
using Xunit;

namespace PrivaVia.Tests.CabinetServer
{
    // The argument checks of these constructors and factories run through stubs/CuttingEdge.Conditions.
    public class ArgumentConditionTests
    {
        [Fact]
        public void A_missing_a_blank_and_an_out_of_range_argument_are_refused_by_name()
        {
            Assert.Equal("correlationId", Assert.Throws<ArgumentNullException>(() => new FieldData(null, "key", "value")).ParamName);
            Assert.Equal("email", Assert.Throws<ArgumentException>(() => M4Sender.FromEmailAndName("  ", "name")).ParamName);
            Assert.Equal("nodeId", Assert.Throws<ArgumentOutOfRangeException>(() => new BOMDossier(0, DossierBOMStatus.NotSent)).ParamName);
        }
    }
}
