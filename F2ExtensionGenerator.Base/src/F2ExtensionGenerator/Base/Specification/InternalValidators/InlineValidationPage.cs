using System.Collections.Generic;

namespace F2ExtensionGenerator.Base.Specification.InternalValidators
{
    /// <summary>
    /// The inline validators that list fields of a record type run on one page.
    /// </summary>
    public class InlineValidationPage
    {
        public int PageNumber { get; private set; }
        public List<InlineValidator> InlineValidators { get; } = new List<InlineValidator>();

        public InlineValidationPage(int pageNumber)
        {
            PageNumber = pageNumber;
        }
    }
}
