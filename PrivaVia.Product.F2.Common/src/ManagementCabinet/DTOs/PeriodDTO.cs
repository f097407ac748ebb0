/*
 * One shelf period, with its text, optional bounds, direction and offset flags, and the element
 * ids for each classification; the text properties show open bounds as localized "Before" or "and
 * after" labels.
 */
using System;
using PrivaVia.Utility;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ManagementCabinet.DTOs
{
    public class PeriodDTO
    {
      public string Text { get; set; }

      public DateTime? StartDate { get; set; }
      public DateTime? EndDate { get; set; }

      public bool Reverse { get; set; }

      public bool IsOffsetPeriod { get; set; }

      public XmlSerializableDictionaryWrapper<List<long>> PeriodClassesWrapper { get; set; }

      public bool NonExistingPeriod { get; set; }

      public PeriodDTO() :
         base()
      {
         PeriodClassesWrapper = new XmlSerializableDictionaryWrapper<List<long>>();
      }
      
      protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize; 

      /// <summary>
      /// A missing start shows "Before" only when there is an end; when both are missing the text
      /// is empty.
      /// </summary>
      public string StartDateText => !StartDate.HasValue ? (EndDate.HasValue ? _("Before") : "") : StartDate.Value.ToString("d");

      /// <summary>
      /// ShelfDTO's element filter treats EndDate as excluded, so the end shown is the day before
      /// it, in short date format.
      /// </summary>
      public string EndDateText => !EndDate.HasValue ? (!StartDate.HasValue ? "" : _("and after")) : EndDate.Value.AddDays(-1)
                                                                                                     .ToString("d");

      public string Description => string.Format("{0}\n{1}\n{2}", Text, StartDateText, EndDateText);
   }
}
