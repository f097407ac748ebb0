using System;

namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class CreateOrUpdateIdentityReferenceArgs
{
    public int Id { get; set; }
    public string Reference { get; set; }
    public DateTime Created { get; set; }
    public string CreatedBy { get; set; }
    public DateTime LastUpdated { get; set; }
    public string LastUpdatedBy { get; set; }
    /// <summary>The user has confirmed a change to a reference that templates still use.</summary>
    public bool Confirmed { get; set; }
}
