/*
 * Feature that sets the responsible person on edit, in a SetResponsibleMode. Equality adds Mode to
 * the base check of runtime type and Enabled, and the hash joins the Enabled and Mode hashes.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;

using System;

public class SetResponsibleOnEditDTO : CaseHelpFeatureDTO, IEquatable<SetResponsibleOnEditDTO>
{
  public SetResponsibleMode Mode { get; set; }

  public bool Equals(SetResponsibleOnEditDTO? other) =>
    other != null
    && base.Equals(other)
    && Mode.Equals(other.Mode);

  public override bool Equals(object? obj)
  {
    if (obj is SetResponsibleOnEditDTO other)
      return Equals(other);

    return false;
  }

  public override int GetHashCode() => $@"
{base.GetHashCode()}
_{Mode.GetHashCode()}".GetHashCode();
}
