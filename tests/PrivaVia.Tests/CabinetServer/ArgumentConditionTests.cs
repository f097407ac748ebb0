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
        public void FieldData_requires_a_correlation_id_and_a_key()
        {
            var missing = Assert.Throws<ArgumentNullException>(() => new FieldData(null, "key", "value"));
            Assert.Equal("correlationId", missing.ParamName);

            var empty = Assert.Throws<ArgumentException>(() => new FieldData("correlation", "", "value"));
            Assert.Equal("key", empty.ParamName);
        }

        [Fact]
        public void M4Sender_rejects_a_blank_email()
        {
            var blank = Assert.Throws<ArgumentException>(() => M4Sender.FromEmailAndName("  ", "name"));
            Assert.Equal("email", blank.ParamName);
        }

        [Fact]
        public void BOMDossier_requires_a_positive_node_id()
        {
            var zero = Assert.Throws<ArgumentOutOfRangeException>(() => new BOMDossier(0, DossierBOMStatus.NotSent));
            Assert.Equal("nodeId", zero.ParamName);

            Assert.Equal(1, new BOMDossier(1, DossierBOMStatus.NotSent).NodeId);
        }
    }
}
