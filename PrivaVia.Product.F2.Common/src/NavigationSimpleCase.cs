/*
 * A SimpleCase that also carries a navigation URL. Relation(null) gives it no table of its own,
 * and its constructors copy case data from another navigation case, a plain SimpleCase, an F2Case
 * or loose id, number and title values.
 */
namespace PrivaVia.Product.F2.Common
{
  using System;

  using PrivaVia.Database.Generic;

  [Serializable]
  [Relation(null)]
  public class NavigationSimpleCase : SimpleCase
  {
    public NavigationSimpleCase()
    {
    }

    public NavigationSimpleCase(NavigationSimpleCase simpleCase)
      : base(simpleCase)
    {
      NavigationUrl = simpleCase.NavigationUrl;
    }

    public NavigationSimpleCase(SimpleCase simpleCase)
      : base(simpleCase)
    {
      // A plain SimpleCase has no URL to copy.
      NavigationUrl = null;
    }

    public NavigationSimpleCase(F2Case f2Case)
      : base(f2Case)
    {
      NavigationUrl = f2Case.NavigationUrl;
    }

    public NavigationSimpleCase(long? f2CaseId, string f2CaseNumber, string f2CaseTitle)
      : base(f2CaseId, f2CaseNumber, f2CaseTitle)
    { }

    /// <summary>
    /// Read by subquery from NodeNavigationItem on the case's NodeId and left out of updates, so
    /// setting it writes nothing back.
    /// </summary>
    [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "SELECT NavigationUrl from NodeNavigationItem WHERE NodeNavigationItem.NodeId = F2Case.NodeId")]
    public string NavigationUrl { get; set; }
  }
}
