/*
 * Archive feature holding an action type; XmlInclude lets XmlSerializer carry the derived
 * letter-day variant where an ArchiveDTO is declared.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;

using System;
using System.Xml.Serialization;

[XmlInclude(typeof(ArchiveAndSetLetterDayToTodayDTO))]
public class ArchiveDTO : CaseHelpFeatureDTO, IEquatable<ArchiveDTO>
{
  public CaseHelpActionType ActionType { get; set; }

  /// <summary>
  /// The base check compares exact runtime types, so an ArchiveDTO never equals its derived
  /// variant.
  /// </summary>
  public bool Equals(ArchiveDTO? other) =>
    other != null
    && base.Equals(other)
    && ActionType.Equals(other.ActionType);

  public override bool Equals(object? obj)
  {
    if (obj is ArchiveDTO other)
      return Equals(other);

    return false;
  }

  public override int GetHashCode() => $@"
{base.GetHashCode()}
_{ActionType.GetHashCode()}".GetHashCode();
}
