using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    /// <summary>
    /// The result of checking the cases for existing copies.
    /// </summary>
    public class CheckCasesForExistingCopiesDTO
    {
        /// <summary>
        /// Gets or sets the cases with existing active copies.
        /// The cases in the list are removed from the <see cref="CheckCasesForExistingCopiesArgs.Cases"/>.
        /// </summary>
        public List<SimpleCase> CasesWithExistingCopies { get; set; }
    }
}
