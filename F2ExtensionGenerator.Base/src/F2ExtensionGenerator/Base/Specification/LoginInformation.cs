/*
 * Holds the login settings of an extension. Logging out on submit is on unless it is turned off,
 * and both validation lists start empty rather than null.
 */
using System.Collections.Generic;
using F2ExtensionGenerator.Base.Specification.ExternalValidators;
using F2ExtensionGenerator.Base.Specification.InternalValidators;

namespace F2ExtensionGenerator.Base.Specification
{
    public class LoginInformation
    {
        public string IdentityProvider { get; set; }
        public string Message { get; set; }
        public bool LogoutOnSubmit { get; set; } = true;
        public bool PrefillIdentity { get; set; }
        public List<ExternalValidation> ExternalValidations { get; set; } = new List<ExternalValidation>();
        public List<InlineValidation> InlineValidations { get; set; } = new List<InlineValidation>();
    }
}
