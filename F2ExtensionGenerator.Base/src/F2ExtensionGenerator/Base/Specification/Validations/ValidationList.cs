/*
 * A plain list of validations, with no members beyond List's own.
 */
using System.Collections.Generic;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    public class ValidationList : List<Validation>
    {
    }
}
