/*
 * Feature that sets the responsible person on a new case from a SetResponsibleValue. Equality adds
 * Value to the base check of runtime type and Enabled, and the hash combines the base and Value
 * hashes.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;

using System;

public class SetResponsibleOnNewCaseDTO : CaseHelpFeatureDTO, IEquatable<SetResponsibleOnNewCaseDTO>
{
  public SetResponsibleValue Value { get; set; }

  public bool Equals(SetResponsibleOnNewCaseDTO? other) =>
    other != null
    && base.Equals(other)
    && Value.Equals(other.Value);

  public override bool Equals(object? obj)
  {
    if (obj is SetResponsibleOnNewCaseDTO other)
      return Equals(other);

    return false;
  }

  public override int GetHashCode() => $@"
{base.GetHashCode()}
_{Value.GetHashCode()}".GetHashCode();
}
