/*
 * Answer to the registration query, with the recipient number and update time.
 */
namespace PrivaVia.Product.F2.Common.DigitalMail;
using System;
public class DigitalMailIsRegisteredDTO
{
    public bool IsRegistered { get; set; }
    public DateTime LastUpdated { get; set; }
    public string? Cxr { get; set; }
}
