/*
 * Returns the answer to that question as a CanResult rather than a plain boolean.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class CanAddDossierToCaseResult
    {
        public CanResult CanAddDossierToCase { get; set; }
    }
}
