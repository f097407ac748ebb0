/*
 * Contract for building all external validators and the external validations for one page number.
 */
namespace PrivaVia.F2.SelfService.Common.ExternalValidators
{
    public interface IHaveExternalValidators
    {
        ExternalValidatorsInformation BuildExternalValidators();
        ExternalValidationsInformation BuildExternalValidationsForPage(int pageNo);
    }
}
