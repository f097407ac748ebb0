/*
 * Validates an in-memory info-fields definition that holds two faults, a string-length Min that is
 * not a number and a set type over an enumeration nobody declares, and expects a message for each.
 */
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.InfoFieldsParsing;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using Xunit;

namespace PrivaVia.Tests.TaskGuides
{
    public class InfoFieldsValidatorTests
    {
        [Fact]
        public void A_non_numeric_string_length_and_a_set_of_a_missing_enumeration_are_reported_as_errors()
        {
            var fields = new InfoFieldsDefinition();
            fields.Types.Add(new SetTypeDefinition { Name = "Colours", EnumType = "Palette", FileName = "a.fields.xml" });
            fields.Fields.Add(new InfoFieldDefinition { Name = "Note", Type = "string", FileName = "a.fields.xml", StringLengthValidator = new StringLengthDefinition { Min = "ten" } });
            fields.Fields.Add(new InfoFieldDefinition { Name = "Picked", Type = "Colours", DefaultValue = "Red", FileName = "a.fields.xml" });

            // Assert.Contains checks membership only, so further messages in the list do not fail
            // the test.
            var errors = new InfoFieldsValidator().Validate(fields, false).Select(e => e.Message).ToList();

            Assert.Contains("The field 'Note' has a non-numeric Min.", errors);
            Assert.Contains("The Type 'Palette' of the set type 'Colours' is not an enumeration type.", errors);
        }
    }
}
