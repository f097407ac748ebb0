/*
 * Supplies the Month rule method, which returns the date's month number from 1 to 12 as a long.
 */
using System;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  class MonthMethod : DateInstancesMethodsBase
  {
    #region Overrides of MethodBaseDefinition

    public override string Name { get { return "Month"; } }

    #endregion Overrides of MethodBaseDefinition

    public override long Invoke(DateTime self)
    {
      return self.Month;
    }
  }
}
