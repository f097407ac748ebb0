/*
 * Supplies the WeekOfYear rule method, which numbers weeks using the calendar, week rule and first
 * weekday of the culture named in UIRulesSettings.WeekNumberCulture.
 */
using System;
using System.Globalization;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  class WeekOfYearMethod : DateInstancesMethodsBase
  {
    #region Overrides of MethodBaseDefinition

    public override string Name { get { return "WeekOfYear"; } }
    public override string Description
    {
      get { return @"Returns the week of the year that includes the date as a number."; }
    }
    #endregion Overrides of MethodBaseDefinition

    private CultureInfo _cultureInfo;

    private CultureInfo CultureInfo
    {
      get
      {
        // The culture is created on the first call for each instance, so a later change to the
        // setting does not affect an existing instance.
        if(_cultureInfo == null)
          _cultureInfo = new CultureInfo(UIRulesSettings.WeekNumberCulture);
        return _cultureInfo;
      }
    }

    public override long Invoke(DateTime self)
    {
      return CultureInfo.Calendar.GetWeekOfYear(self, CultureInfo.DateTimeFormat.CalendarWeekRule,
                                                CultureInfo.DateTimeFormat.FirstDayOfWeek);
    }
  }
}
