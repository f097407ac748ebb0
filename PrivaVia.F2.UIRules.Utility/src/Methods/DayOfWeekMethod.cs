/*
 * Supplies the DayOfWeek rule method, which casts DateTime.DayOfWeek to a number and widens it to
 * long, so Sunday gives 0 and Saturday gives 6.
 */
using System;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  class DayOfWeekMethod : DateInstancesMethodsBase
  {
    #region Overrides of MethodBaseDefinition

    public override string Name { get { return "DayOfWeek"; } }
    public override string Description
    {
      get { return @"Returns the day of the week as a number. Sunday is 0."; }
    }
    #endregion Overrides of MethodBaseDefinition

    public override long Invoke(DateTime self)
    {
      return (int)self.DayOfWeek;
    }
  }
}
