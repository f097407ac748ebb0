/*
 * Checks the e-mail validator. A well-formed address passes and leaves the error null. An empty
 * string passes unless emptyStringResultsInError is set. A malformed address fails with a message
 * set through the ref parameter.
 */
using Xunit;
using TextUtility = PrivaVia.StringUtility.Utility;

namespace PrivaVia.Tests.Base
{
    [Collection("AppSettingsProvider")]
    public class EmailValidationTests
    {
        [Fact]
        public void IsValidEMail_accepts_an_address_and_names_the_fault_of_a_bad_one()
        {
            string error = null;
            Assert.True(TextUtility.IsValidEMail("anna.berg@example.dk", ref error));
            Assert.Null(error);
            Assert.True(TextUtility.IsValidEMail("", ref error));
            Assert.False(TextUtility.IsValidEMail("", ref error, emptyStringResultsInError: true));

            // In "anna,berg" the comma sits at zero-based index 4, which the message reports as
            // "position 4".
            Assert.False(TextUtility.IsValidEMail("anna,berg@example.dk", ref error));
            Assert.Contains("position 4", error);
            Assert.False(TextUtility.IsValidEMail("anna.berg", ref error));
            Assert.NotNull(error);
        }
    }
}
