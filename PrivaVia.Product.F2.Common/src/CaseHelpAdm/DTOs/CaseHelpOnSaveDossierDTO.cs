/*
 * Groups the three case-help features applied when a dossier is saved and gives them value
 * equality. Each feature property starts with a fresh default object and rejects null, so Equals
 * and GetHashCode can dereference them without checks.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs;

using System;
using PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;

public class CaseHelpOnSaveDossierDTO : IEquatable<CaseHelpOnSaveDossierDTO>
{
  private ArchiveAndSetLetterDayToTodayDTO _archiveAndSetLetterDayToToday = new ArchiveAndSetLetterDayToTodayDTO();
  public ArchiveAndSetLetterDayToTodayDTO ArchiveAndSetLetterDayToToday
  {
    get => _archiveAndSetLetterDayToToday;
    // Null throws ArgumentNullException naming the property, which keeps every feature non-null.
    set => _archiveAndSetLetterDayToToday = value ?? throw new ArgumentNullException("ArchiveAndSetLetterDayToToday");
  }

  private SuggestAssignToCaseDTO _suggestAssignToCase = new SuggestAssignToCaseDTO();
  public SuggestAssignToCaseDTO SuggestAssignToCase
  {
    get => _suggestAssignToCase;
    set => _suggestAssignToCase = value ?? throw new ArgumentNullException("SuggestAssignToCase");
  }

  private ExpandAccessTypeDTO _expandAccessType = new ExpandAccessTypeDTO();
  public ExpandAccessTypeDTO ExpandAccessType
  {
    get => _expandAccessType;
    set => _expandAccessType = value ?? throw new ArgumentNullException("ExpandAccessType");
  }

  /// <summary>
  /// Each comparison uses the feature's typed Equals, which through the shared base also checks
  /// exact runtime type and Enabled.
  /// </summary>
  public bool Equals(CaseHelpOnSaveDossierDTO? other) =>
    other != null
    && ArchiveAndSetLetterDayToToday.Equals(other.ArchiveAndSetLetterDayToToday)
    && SuggestAssignToCase.Equals(other.SuggestAssignToCase)
    && ExpandAccessType.Equals(other.ExpandAccessType);

  public override bool Equals(object? obj)
  {
    if (obj is CaseHelpOnSaveDossierDTO other)
      return Equals(other);

    return false;
  }

  /// <summary>
  /// Joins the three feature hashes into one string with newlines and underscores and hashes that
  /// string, so equal DTOs give equal hashes.
  /// </summary>
  public override int GetHashCode() => $@"
{ArchiveAndSetLetterDayToToday.GetHashCode()}
_{SuggestAssignToCase.GetHashCode()}
_{ExpandAccessType.GetHashCode()}".GetHashCode();
}
