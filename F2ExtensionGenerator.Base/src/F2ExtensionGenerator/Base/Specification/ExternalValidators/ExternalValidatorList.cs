using System.Collections.Generic;
using PrivaVia.F2.SelfService.Common.ExternalValidators;

namespace F2ExtensionGenerator.Base.Specification.ExternalValidators
{
    /// <summary>
    /// Adds no members; it behaves as a List of ExternalValidator.
    /// </summary>
    public class ExternalValidatorList : List<ExternalValidator>
    {
    }
}
