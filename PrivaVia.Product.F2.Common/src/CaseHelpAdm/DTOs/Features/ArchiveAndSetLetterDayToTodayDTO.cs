/*
 * Archive feature extended with a flag for setting the letter day to today; equality and hash
 * build on ArchiveDTO's and add that flag.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;

using System;

public class ArchiveAndSetLetterDayToTodayDTO : ArchiveDTO, IEquatable<ArchiveAndSetLetterDayToTodayDTO>
{
  public bool SetLetterDayToToday { get; set; }

  /// <summary>
  /// base.Equals resolves to ArchiveDTO's typed overload, which checks runtime type, Enabled and
  /// ActionType.
  /// </summary>
  public bool Equals(ArchiveAndSetLetterDayToTodayDTO? other) =>
    other != null
    && base.Equals(other)
    && SetLetterDayToToday == other.SetLetterDayToToday;

  public override bool Equals(object? obj)
  {
    if (obj is ArchiveAndSetLetterDayToTodayDTO other)
      return Equals(other);

    return false;
  }

  public override int GetHashCode() => $@"
{base.GetHashCode()}
_{SetLetterDayToToday.GetHashCode()}".GetHashCode();
}
