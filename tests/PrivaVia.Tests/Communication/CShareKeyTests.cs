/*
 * Checks that a generated share key is 40 lowercase hex digits and that two calls give different
 * keys.
 */
using PrivaVia.Cabinet.Server.Server.CShare;
using Xunit;

namespace PrivaVia.Tests.Communication
{
    public class CShareKeyTests
    {
        [Fact]
        public void A_share_key_is_40_lowercase_hex_characters_and_new_each_time()
        {
            var key = CShareUtility.GenerateCShareKey();

            Assert.Matches("^[0-9a-f]{40}$", key);
            Assert.NotEqual(key, CShareUtility.GenerateCShareKey());
        }
    }
}
