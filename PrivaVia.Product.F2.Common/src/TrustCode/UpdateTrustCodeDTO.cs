using System;

namespace PrivaVia.Product.F2.Common.TrustCode
{
  /// <summary>
  /// Class for updating trust codes
  /// </summary>
  public class UpdateTrustCodeDTO
  {
    /// <summary>
    /// Primary key
    /// </summary>
    public Int32 Id { get; set; }
    /// <summary>
    /// Trust code name (unique)
    /// </summary>
    public string TrustName { get; set; }
    /// <summary>
    /// Trust code description (metadata description)
    /// </summary>
    public string TrustDescription { get; set; }
    /// <summary>
    /// Foreign system id (on synchronized entities)
    /// </summary>
    public string SynchronizationKey { get; set; }
    /// <summary>
    /// Is active or not
    /// </summary>
    public bool TrustActive { get; set; }
  }
}
