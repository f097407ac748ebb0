/*
 * Carries the name, address and postal code used to search for CPR matches by address.
 */
namespace PrivaVia.Product.F2.Common.CPR;

public class FindCPRFromAddressArgs
{
    public string Name { get; set; }

    public string Address { get; set; }

    public string PostalCode { get; set; }
}
