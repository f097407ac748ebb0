namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;

using System;
using System.Xml.Serialization;

/// <summary>
/// Every concrete feature must be listed here so that XmlSerializer can handle it through a
/// CaseHelpFeatureDTO reference.
/// </summary>
[XmlInclude(typeof(ArchiveDTO))]
[XmlInclude(typeof(ExpandAccessTypeDTO))]
[XmlInclude(typeof(SetResponsibleOnEditDTO))]
[XmlInclude(typeof(SetResponsibleOnNewCaseDTO))]
[XmlInclude(typeof(SuggestAssignToCaseDTO))]
public abstract class CaseHelpFeatureDTO : IEquatable<CaseHelpFeatureDTO>
{
  public CaseHelpFeatureDTO() {}

  public bool Enabled { get; set; }

  /// <summary>
  /// Base equality covers the concrete type and Enabled; hash covers Enabled only. Through
  /// IEquatable, as the default comparer of a base-typed list calls it, the feature's own Equals
  /// decides, so its settings count too.
  /// </summary>
  public bool Equals(CaseHelpFeatureDTO? other) =>
    other != null
    && GetType() == other.GetType()
    && Enabled == other.Enabled;

  bool IEquatable<CaseHelpFeatureDTO>.Equals(CaseHelpFeatureDTO? other) => Equals((object?)other);

  public override bool Equals(object? obj)
  {
    if (obj is CaseHelpFeatureDTO other)
      return Equals(other);

    return false;
  }

  public override int GetHashCode() => Enabled.GetHashCode();
}
