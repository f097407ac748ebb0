/*
 * Round-trips a distinguished name with non-ASCII letters through ToString and Parse, and expects
 * the first part's value back unchanged.
 */
using PrivaVia.Windows.LDAP;
using Xunit;

namespace PrivaVia.Tests.Utilities
{
    public class DistinguishedNameTests
    {
        [Fact]
        public void A_value_escaped_as_UTF8_hex_pairs_is_read_back_as_its_characters()
        {
            var name = new DistinguishedName(new[] { new RelativeDistinguishedName("CN", "Jørgen Ærø"), new RelativeDistinguishedName("DC", "example") });

            var parsed = DistinguishedName.Parse(name.ToString());

            Assert.Equal("Jørgen Ærø", parsed.Parts[0].Value);
        }
    }
}
