using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.F2.SelfService.Common.ExternalValidators
{
    public class ExternalValidationsInformation
    {
        public List<ExternalValidation> ExternalValidations { get; set; }

        /// <summary>
        /// Checks if the input is not null and if all external validations are valid.
        /// </summary>
        private static bool IsValid(ExternalValidationsInformation evi)
        {
            // A null container or a null list counts as invalid.
            if (evi == null ||
                evi.ExternalValidations == null)
                return false;

            // An empty list counts as valid because All is true for no items.
            return evi.ExternalValidations.All(ev => ExternalValidation.IsValid(ev));
        }

        /// <summary>
        /// Checks if the input is not null and if all external validations are all valid.
        /// If both previous conditions are true, the input it is returned. Otherwise, null vaue is returned.
        /// </summary>
        public static ExternalValidationsInformation ValidOrNull(ExternalValidationsInformation evi)
        {
            return IsValid(evi) ? evi : null;
        }
    }
}
