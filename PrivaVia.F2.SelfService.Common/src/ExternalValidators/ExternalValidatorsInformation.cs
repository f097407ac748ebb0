using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.F2.SelfService.Common.ExternalValidators
{
    public class ExternalValidatorsInformation
    {
        public List<ExternalValidator> ExternalValidators { get; set; }

        /// <summary>
        /// Checks if the input is not null and if all external validators are valid.
        /// </summary>
        private static bool IsValid(ExternalValidatorsInformation evi)
        {
            // A null container or a null list counts as invalid.
            if (evi == null ||
                evi.ExternalValidators == null)
                return false;

            // An empty list counts as valid, and a null element makes the whole set invalid.
            return evi.ExternalValidators.All(ev => ExternalValidator.IsValid(ev));
        }

        /// <summary>
        /// Checks if the input is not null and if all external validators are all valid.
        /// If both previous conditions are true, the input it is returned. Otherwise, null value is returned.
        /// </summary>
        public static ExternalValidatorsInformation ValidOrNull(ExternalValidatorsInformation evi)
        {
            return IsValid(evi) ? evi : null;
        }
    }
}
