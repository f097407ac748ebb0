/*
 * Supplies the Day rule method, which returns the date's day of the month (1 to 31) as a long.
 */
using System;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  class DayMethod : DateInstancesMethodsBase
  {
    #region Overrides of MethodBaseDefinition

    public override string Name { get { return "Day"; } }

    #endregion Overrides of MethodBaseDefinition

    public override long Invoke(DateTime self)
    {
      return self.Day;
    }
  }
}
