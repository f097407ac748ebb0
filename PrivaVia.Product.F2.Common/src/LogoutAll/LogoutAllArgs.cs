namespace PrivaVia.Product.F2.Common.LogoutAll
{
  /// <summary>
  /// Names the user (by the doc id of the user's party) who is logged out of all applications.
  /// </summary>
  public class LogoutAllArgs
  {
    public int UserDocId { get; set; }
  }
}
