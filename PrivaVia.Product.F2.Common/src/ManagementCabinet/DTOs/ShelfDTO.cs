/*
 * Builds the periods of a cabinet shelf around an anchor date and sorts the shelf's elements into
 * them by classification. MkShelf picks an anchor, a step function, a step size and a label
 * function for each period size, and BuildPeriods then runs two passes from that one anchor. Real
 * periods go one way and offset periods the other, and reverse flips both. Each period includes
 * its start and excludes its end, and the outermost ones are left open. NrOfPeriods,
 * NrOfOffsetPeriods and Elements must be set before MkShelf, which appends to Periods and
 * OffsetPeriods without clearing them.
 */
namespace PrivaVia.Product.F2.Common.ManagementCabinet.DTOs
{
   using System;
   using System.Collections.Generic;
   using System.Globalization;
   using System.Linq;
   using Utility;
   using PrivaVia.Utility;

   public class ShelfDTO
   {
      protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

      public string Label { get; set; }

      public int NrOfPeriods { get; set; }

      public int NrOfOffsetPeriods { get; set; }

      public List<ElementDTO> Elements { get; set; }

      public List<PeriodDTO> Periods { get; set; }

      public List<PeriodDTO> OffsetPeriods { get; set; }


      public ShelfDTO() :
         base()
      {
         Elements = new List<ElementDTO>();
         Periods = new List<PeriodDTO>();
         OffsetPeriods = new List<PeriodDTO>();
      }

      /// <summary>
      /// Without startDate the anchor is today at midnight; a given startDate is used as it is,
      /// time of day included. A period size with no case throws NotImplementedException.
      /// </summary>
      public void MkShelf(PeriodSize periodSize, List<ClassificationDef> classifications, bool reverse, DayOfWeek firstDayOfWeek, 
                          CalendarWeekRule calendarWeekRule, DateTime? startDate = null)
      {
         var currentDate = DateTime.Now.Date;

         if (startDate.HasValue)
            currentDate = startDate.Value;

         switch (periodSize)
         {
            case PeriodSize.Day:
               var incVal = 1;
               Func<DateTime, int, DateTime> incFun = (d, i) => d.AddDays(i);
               // Labels are computed from the MkShelf anchor. When reverse differs from isOffset
               // the period lies before the anchor, so index i maps to the anchor minus i+1 days;
               // otherwise it maps to the anchor plus i. The label is the first three letters of
               // the upper-cased day name in the current culture.
               Func<int, bool, string> txtFun = (i, isOffset) => currentDate.AddDays(reverse != isOffset ? -(i + 1) : i).ToString("dddd").ToUpper().Substring(0, 3);
               BuildPeriods(currentDate, incFun, incVal, txtFun, reverse, periodSize, classifications);
               break;
            case PeriodSize.Week:
               incVal = 7;
               incFun = (d, i) => d.AddDays(i);
               // Week, Month and Year label periods only by the localized size description and
               // i+1, so real and offset periods are each numbered from 1, and the text ends with
               // a space.
               txtFun = (i, b) => $"{EnumLocalizer.GetEnumDescription(typeof(PeriodSize), periodSize, true)} {i + 1} ";
               BuildPeriods(currentDate, incFun, incVal, txtFun, reverse, periodSize, classifications);
               break;

            case PeriodSize.CalendarWeek:
               System.Globalization.Calendar cal = DateTimeFormatInfo.CurrentInfo.Calendar;

               // Moves back to the latest firstDayOfWeek on or before the anchor: for a Wednesday
               // with Monday as first day, (3 - 1 + 7) % 7 = 2 days back. Adding 7 keeps the value
               // non-negative before the modulo.
               var weekDate = currentDate.AddDays(-(((int) currentDate.DayOfWeek -
                                                     (int) firstDayOfWeek + 7) % 7));

               // In reverse the real periods step backwards, so starting one week later makes the
               // first of them the current week.
               if (reverse)
                  weekDate = cal.AddWeeks(weekDate, 1);

               incVal = 1;
               incFun = (d, i) => cal.AddWeeks(d, i);
               // Labels use the week-of-year number of the shifted week, from the current
               // culture's calendar with the given week rule and first day.
               txtFun = (i, isOffset) => _("Week {0}",cal.GetWeekOfYear(cal.AddWeeks(
                                             weekDate, reverse != isOffset ? -(i + 1) : i),
                                             calendarWeekRule, firstDayOfWeek));
               BuildPeriods(weekDate, incFun, incVal, txtFun, reverse, periodSize, classifications);
               break;

            case PeriodSize.Month:
               incVal = 1;
               incFun = (d, i) => d.AddMonths(i);
               txtFun = (i, b) => $"{EnumLocalizer.GetEnumDescription(typeof(PeriodSize), periodSize, true)} {i + 1} ";
               BuildPeriods(currentDate, incFun, incVal, txtFun, reverse, periodSize, classifications);
               break;
            case PeriodSize.CalendarMonth:
               // Aligns to the first of the month. In reverse it moves to the first of next month,
               // so the first backward period is the current month. Labels are upper-cased
               // abbreviated month names.
               var currentMonth = new DateTime(currentDate.Year, currentDate.Month, 1);

               if (reverse)
                  currentMonth = currentMonth.AddMonths(1);

               incVal = 1;
               incFun = (d, i) => d.AddMonths(i);
               txtFun = (i, isOffset) => currentMonth.AddMonths(reverse != isOffset ? -(i + 1) : i).ToString("MMM").ToUpper();
               BuildPeriods(currentMonth, incFun, incVal, txtFun, reverse, periodSize, classifications);
               break;
            case PeriodSize.Year:
               incVal = 1;
               incFun = (d, i) => d.AddYears(i);
               txtFun = (i, b) => $"{EnumLocalizer.GetEnumDescription(typeof(PeriodSize), periodSize, true)} {i + 1} ";
               BuildPeriods(currentDate, incFun, incVal, txtFun, reverse, periodSize, classifications);
               break;
            case PeriodSize.CalendarYear:
               // Same alignment as the calendar month case, on January 1, and labeled with the
               // four-digit year.
               var currentYear = new DateTime(currentDate.Year, 1, 1);

               if (reverse)
                  currentYear = currentYear.AddYears(1);

               incVal = 1;
               incFun = (d, i) => d.AddYears(i);
               txtFun = (i, isOffset) => currentYear.AddYears(reverse != isOffset ? -(i + 1) : i).ToString("yyyy");
               BuildPeriods(currentYear, incFun, incVal, txtFun, reverse, periodSize, classifications);
               break;
            default:
               throw new NotImplementedException(string.Format("There is no implementation for period size {0} yet", periodSize));
         }
      }

      private void BuildPeriods(DateTime currentDate, Func<DateTime, int, DateTime> incrementDate, int incrementVal, Func<int, bool, string> textFunc, 
                                bool reverse, PeriodSize periodSize, List<ClassificationDef> classifications)
      {
         var tmpDate = currentDate;
         BuildRealPeriods(tmpDate, incrementDate, incrementVal, textFunc, reverse, periodSize, classifications);

         tmpDate = currentDate;
         BuildOffsetPeriods(tmpDate, incrementDate, incrementVal, textFunc, reverse, periodSize, classifications);
      }

      private void BuildRealPeriods(DateTime currentDate, Func<DateTime, int, DateTime> incrementDate, int incrementVal, Func<int, bool, string> textFunc, 
                                    bool reverse, PeriodSize periodSize, List<ClassificationDef> classifications)
      {
         // Offset periods take their share of NrOfPeriods; when NrOfOffsetPeriods is at least
         // NrOfPeriods this is zero or less, and no real period is built.
         var realPeriods = NrOfPeriods - NrOfOffsetPeriods;

         var incVal = reverse ? -incrementVal : incrementVal;

         for (var i = 0; i < realPeriods; i++)
         {
            var period = new PeriodDTO {Text = textFunc(i, false), Reverse = reverse, IsOffsetPeriod = false};

            if (reverse)
            {
               // Reverse walks back from the anchor, so each period ends at the current position
               // and starts one step earlier. The first period has an open end only when there are
               // no offset periods to cover that side, and the last has an open start.
               period.EndDate = (i == 0 && NrOfOffsetPeriods == 0 ? null : (DateTime?) currentDate);
               period.StartDate = (i == realPeriods - 1 ? null : (DateTime?) incrementDate(currentDate, incVal));
            }
            else
            {
               // Forward example with NrOfPeriods 5, NrOfOffsetPeriods 2 and a one-day step from
               // anchor D: three real periods [D, D+1), [D+1, D+2) and [D+2, open). The first
               // would have an open start if there were no offset periods.
               period.StartDate = (i == 0 && NrOfOffsetPeriods == 0 ? null : (DateTime?) currentDate);
               period.EndDate = (i == realPeriods - 1 ? null : (DateTime?) incrementDate(currentDate, incVal));
            }

            currentDate = incrementDate(currentDate, incVal);
            // Matches elements whose PeriodMarker lies in [StartDate, EndDate), with a missing
            // bound taken as unbounded; an element without a PeriodMarker never lands in any
            // period.
            var periodElements = Elements.Where(e => e.PeriodMarker.HasValue && (period.StartDate.HasValue
                                                                                    ? (period.EndDate.HasValue
                                                                                          ? period.StartDate.Value <=
                                                                                            e.PeriodMarker.Value &&
                                                                                            period.EndDate.Value >
                                                                                            e.PeriodMarker.Value
                                                                                          : period.StartDate.Value <=
                                                                                            e.PeriodMarker.Value)
                                                                                    : period.EndDate.HasValue
                                                                                       ? e.PeriodMarker.Value <
                                                                                         period.EndDate.Value
                                                                                       : true))
                                              .ToList();


            SetClassifications(period, periodElements, classifications);
            Periods.Add(period);
         }
      }

      private void BuildOffsetPeriods(DateTime currentDate, Func<DateTime, int, DateTime> incrementDate, int incrementVal, Func<int, bool, string> textFunc, 
                                      bool reverse, PeriodSize periodSize, List<ClassificationDef> classifications)
      {
         var incVal = reverse ? incrementVal : -incrementVal;

         for (var i = 0; i < NrOfOffsetPeriods; i++)
         {
            // offsetDiff is zero or more only when there are no real periods. Then the first
            // offsetDiff offset periods are marked non-existing and get no dates and no elements,
            // and the next one gets an open end (an open start in reverse).
            int offsetDiff = NrOfOffsetPeriods - NrOfPeriods;
            var period = new PeriodDTO
                         {
                            Text = textFunc(i, true),
                            Reverse = reverse,
                            IsOffsetPeriod = true,
                            NonExistingPeriod = offsetDiff >= 0 && i <= offsetDiff - 1 //if there are more offset elements than elements in the cabinet we need to represent the empty periods
                         };

            if (!reverse)
            {
               // Continuing the example above, offsetDiff is -3, so it clears no bound: the two
               // offset periods are [D-1, D) and (open, D-1), the last with an open start.
               period.EndDate = (offsetDiff >= 0 && i <= offsetDiff ? null : (DateTime?) currentDate);
               period.StartDate = (i == NrOfOffsetPeriods - 1
                                      ? null
                                      :
                                      offsetDiff >= 0 && i <= offsetDiff - 1
                                         ? null
                                         : (DateTime?) incrementDate(currentDate, incVal));
            }
            else
            {
               // Mirror of the forward case: in reverse, offset periods go forward from the
               // anchor, each starting at the current position and ending one step later.
               period.StartDate = (offsetDiff >= 0 && i <= offsetDiff ? null : (DateTime?) currentDate);
               period.EndDate = (i == NrOfOffsetPeriods - 1
                                    ? null
                                    :
                                    offsetDiff >= 0 && i <= offsetDiff - 1
                                       ? null
                                       : (DateTime?) incrementDate(currentDate, incVal));
            }

            // The position also moves for non-existing periods. So with NrOfPeriods 3,
            // NrOfOffsetPeriods 5 and a forward one-day step, the third offset period is [D-3,
            // open).
            currentDate = incrementDate(currentDate, incVal);

            var periodElements = new List<ElementDTO>();

            // Non-existing periods skip the filter, whose open bounds would match every dated
            // element, and keep an empty element list.
            if (!period.NonExistingPeriod)
               periodElements = Elements.Where(e => e.PeriodMarker.HasValue && (period.StartDate.HasValue
                                                                                   ? (period.EndDate.HasValue
                                                                                         ? period.StartDate.Value <=
                                                                                           e.PeriodMarker.Value &&
                                                                                           period.EndDate.Value >
                                                                                           e.PeriodMarker.Value
                                                                                         : period.StartDate.Value <=
                                                                                           e.PeriodMarker.Value)
                                                                                   : period.EndDate.HasValue
                                                                                      ? e.PeriodMarker.Value <
                                                                                        period.EndDate.Value
                                                                                      : true))
                                        .ToList();

            SetClassifications(period, periodElements, classifications);
            OffsetPeriods.Add(period);
         }
      }

      /// <summary>
      /// Builds one id list per classification name, which is empty when no element of that color
      /// group falls in the period. Elements whose ColorGroup matches no name are left out, and the
      /// period's existing wrapper is replaced.
      /// </summary>
      private void SetClassifications(PeriodDTO period, List<ElementDTO> periodElements, List<ClassificationDef> classifications)
      {
         var classes = new Dictionary<string, List<long>>();

         foreach (var classification in classifications)
         {
            // A repeated name overwrites the same key with an equal list; a null Name would make
            // the dictionary indexer throw.
            classes[classification.Name] = periodElements.Where(e => e.ColorGroup == classification.Name)
                                                         .Select(e => e.ElementId)
                                                         .ToList();
         }

         period.PeriodClassesWrapper = new XmlSerializableDictionaryWrapper<List<long>>(classes);
      }
   }
}
