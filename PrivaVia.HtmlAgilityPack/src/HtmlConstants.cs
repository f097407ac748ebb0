namespace PrivaVia.HtmlAgilityPack
{
	/// <summary>
	/// Lowercase tag names.
	/// </summary>
	public static class HtmlConstants
  {
    /// <summary>
    /// Represents a table row
    /// </summary>
    public const string Tr = "tr";
    /// <summary>
    /// Represents a table data element
    /// </summary>
    public const string Td = "td";
	}
}
