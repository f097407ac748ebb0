namespace PrivaVia.Product.F2.Common
{
  /// <summary>
  /// Gives direct access to the dynamic enums and defines a instance that can be set.
  /// </summary>
  public static class DynamicEnums
  {
    /// <summary>
    /// The instance that holds every implementation method.
    /// </summary>
    public static IDynamicEnums Impl { get; set; }
  }
}
