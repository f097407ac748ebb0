/*
 * Returns CPR address-search matches together with the searched name, address and postal code and
 * an error message.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CPR;

public class FindCPRFromAddressDTO
{
    public string ErrorMessage { get; set; }
    public string SearchName { get; set; }
    public string SearchAddress { get; set; }
    public string SearchPostalCode { get; set; }

    public List<CPRResultDTO> Results { get; set; }
}
