/*
 * Supplies the DayOfYear rule method, which returns DateTime.DayOfYear as a long; the shared date
 * base class unboxes the value and rejects anything that is not a date.
 */
using System;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  class DayOfYearMethod : DateInstancesMethodsBase
  {
    #region Overrides of MethodBaseDefinition

    public override string Name { get { return "DayOfYear"; } }

    public override string Description
    {
      get { return @"Returns the day of the year as a number. January 1st is 0."; }
    }

    #endregion Overrides of MethodBaseDefinition

    public override long Invoke(DateTime self)
    {
      return self.DayOfYear;
    }
  }
}
