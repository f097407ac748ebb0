/*
 * Wraps a single GetDataFromCPRArgs value as the argument object of one request.
 */
using PrivaVia.Product.F2.Common.CPR;

namespace PrivaVia.Product.F2.Common.PartyProperties.Args
{
    public class UpdateExternalPartyFromCPRAndGetPartyPropertiesArgs
    {
        public GetDataFromCPRArgs GetDataFromCPRArgs { get; set; }
    }
}
