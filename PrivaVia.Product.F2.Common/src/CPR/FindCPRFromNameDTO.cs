/*
 * Returns the CPR matches for a name search, or an error message.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CPR;

public class FindCPRFromNameDTO
{
    public string ErrorMessage { get; set; }

    public List<CPRResultDTO> Results { get; set; }
}
