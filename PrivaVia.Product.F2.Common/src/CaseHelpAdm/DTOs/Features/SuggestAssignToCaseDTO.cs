/*
 * Feature that suggests assignment to a case, with flags for requiring confirmation and for
 * limiting it to archived or to-be-archived items.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;

using System;

public class SuggestAssignToCaseDTO : CaseHelpFeatureDTO, IEquatable<SuggestAssignToCaseDTO>
{
  public bool RequireConfirmation { get; set; }

  public bool OnlyIfArchivedOrToBeArchived { get; set; }

  /// <summary>
  /// Two suggestions match only with the same runtime type, Enabled and both flags; the hash covers
  /// the same fields, so matching objects hash alike.
  /// </summary>
  public bool Equals(SuggestAssignToCaseDTO? other) =>
    other != null
    && base.Equals(other)
    && OnlyIfArchivedOrToBeArchived == other.OnlyIfArchivedOrToBeArchived
    && RequireConfirmation == other.RequireConfirmation;

  public override bool Equals(object? obj)
  {
    if (obj is SuggestAssignToCaseDTO other)
      return Equals(other);

    return false;
  }

  public override int GetHashCode() => $@"
{base.GetHashCode()}
_{OnlyIfArchivedOrToBeArchived.GetHashCode()}
_{RequireConfirmation.GetHashCode()}".GetHashCode();
}
