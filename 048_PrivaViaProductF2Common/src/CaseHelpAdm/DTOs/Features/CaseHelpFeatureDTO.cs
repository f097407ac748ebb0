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
  /// Base equality and hash cover Enabled only.
  /// </summary>
  public bool Equals(CaseHelpFeatureDTO? other) =>
    other != null
    && Enabled == other.Enabled;

  public override bool Equals(object? obj)
  {
    if (obj is CaseHelpFeatureDTO other)
      return Equals(other);

    return false;
  }

  public override int GetHashCode() => Enabled.GetHashCode();
}
