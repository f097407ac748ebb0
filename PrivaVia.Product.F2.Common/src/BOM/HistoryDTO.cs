/*
 * Wraps a single history string so it can travel as a data transfer object.
 */
namespace PrivaVia.Product.F2.Common.BOM;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

public class HistoryDTO
{
  public string History { get; set; }
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
