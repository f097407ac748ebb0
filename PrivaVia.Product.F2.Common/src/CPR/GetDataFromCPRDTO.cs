/*
 * Holds the result of a CPR lookup: an error message, the matched EsdhParty, and the person's
 * name, address, protected-address flag, status code and update time.
 */
using System;

namespace PrivaVia.Product.F2.Common.CPR;

public class GetDataFromCPRDTO
{
    public string ErrorMessage { get; set; }
    public EsdhParty Party { get; set; }
    public string CPR { get; set; }
    public string Name { get; set; }
    public string Address1 { get; set; }
    public string Address2 { get; set; }
    public string PostalCode { get; set; }
    public string City { get; set; }
    public string CountryCode { get; set; }
    public bool ProtectedAddress { get; set; }
    public string CPRStatusCode { get; set; }
    /// <summary>
    /// Non-nullable, so it reads as DateTime.MinValue when never assigned.
    /// </summary>
    public DateTime UpdatedFromCPR { get; set; }
}
