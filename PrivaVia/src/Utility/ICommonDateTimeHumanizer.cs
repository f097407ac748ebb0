/*
 * Formats DateTime values as display text: a default date, time or date and time, dates with
 * weekday names or passed time, and a short date.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Utility
{
   public interface ICommonDateTimeHumanizer
   {
      string ToDefaultDate(Nullable<DateTime> dateTime);

      /// <summary>
      /// showSeconds is optional and false unless passed.
      /// </summary>
      string ToDefaultDateAndTime(Nullable<DateTime> dateTime, bool showSeconds = false);

      string ToDefaultTime(Nullable<DateTime> dateTime);

      string ToDateTextWithPassedTime(DateTime dateTime, bool showSecondsOnPassedTime);

      string ToDateText(DateTime dateTime, bool showWeekdayNames);

      string ToShortDateText(DateTime serverTime);

      string ToDateTimeText(DateTime dt, bool showWeekdayNames);
   }
}
