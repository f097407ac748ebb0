namespace PrivaVia.Product.F2.Common.CAI;

/// <summary>
/// Extension methods for the AIVisibilityType enum.
/// </summary>
public static class AIVisibilityTypeExtensions
{
  /// <returns>True if the visibility type means that a prompt should be visible for standard users, otherwise false.</returns>
  public static bool IsVisible(this AIVisibilityType visibility) =>
          visibility == AIVisibilityType.Visible;
}
