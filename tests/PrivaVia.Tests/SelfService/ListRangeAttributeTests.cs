/*
 * Checks that a ListRangeAttribute built with double bounds validates a list by its number of
 * entries and words its error with the display name and the bounds as whole numbers.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using PrivaVia.F2.SelfService.Common.Validation;
using Xunit;

namespace PrivaVia.Tests.SelfService
{
    public class ListRangeAttributeTests
    {
        [Fact]
        public void A_list_range_with_double_bounds_counts_the_entries_of_the_list()
        {
            var range = new ListRangeAttribute(1.0, 2.0);
            var context = new ValidationContext(new object()) { DisplayName = "Rooms" };

            Assert.Equal(ValidationResult.Success, range.GetValidationResult(new List<string> { "a" }, context));
            // Three entries exceed the upper bound 2, and the bounds 1.0 and 2.0 print as 1 and 2.
            Assert.Equal("The list 'Rooms' must have between 1 and 2 entries.", range.GetValidationResult(new List<string> { "a", "b", "c" }, context).ErrorMessage);
        }
    }
}
