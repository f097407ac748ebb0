/*
 * Feature for expanding the access type, holding an action type and an ExpandAccessTypeValue. Two
 * instances are equal only when runtime type, Enabled and both values match.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;

using System;

public class ExpandAccessTypeDTO : CaseHelpFeatureDTO, IEquatable<ExpandAccessTypeDTO>
{
  public CaseHelpActionType ActionType { get; set; }

  public ExpandAccessTypeValue Value { get; set; }

  public bool Equals(ExpandAccessTypeDTO? other) =>
    other != null
    && base.Equals(other)
    && ActionType.Equals(other.ActionType)
    && Value.Equals(other.Value);

  public override bool Equals(object? obj)
  {
    if (obj is ExpandAccessTypeDTO other)
      return Equals(other);

    return false;
  }

  /// <summary>
  /// The hash joins the base, action and value hashes into one string, covering the fields Equals
  /// compares.
  /// </summary>
  public override int GetHashCode() => $@"
{base.GetHashCode()}
_{ActionType.GetHashCode()}
_{Value.GetHashCode()}".GetHashCode();
}
