/*
 * Contract for running inline validations for a page, optionally limited to a list name, and for
 * exposing the collected messages.
 */
using System.Collections.Generic;
using PrivaVia.F2.SelfService.Common.Validation;

namespace PrivaVia.F2.SelfService.Common.Validation
{
    public interface IHaveInlineValidations
    {
        IEnumerable<InlineValidationResult> ValidateInline(int pageNo, string listName = null);

        List<InlineValidationMessage> InlineValidationMessages { get; }
    }
}
