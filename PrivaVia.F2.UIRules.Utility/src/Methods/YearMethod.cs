/*
 * Supplies the Year rule method, which returns the date's year (1 to 9999 for DateTime) as a long.
 */
using System;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  class YearMethod : DateInstancesMethodsBase
  {
    #region Overrides of MethodBaseDefinition

    public override string Name { get { return "Year"; } }

    #endregion Overrides of MethodBaseDefinition

    public override long Invoke(DateTime self)
    {
      return self.Year;
    }
  }
}
