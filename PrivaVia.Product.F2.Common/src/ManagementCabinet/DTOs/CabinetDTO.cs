/*
 * Holds a cabinet definition made of shelves with cabinet-wide period size, classifications and
 * ordering. MkCabinet builds each shelf from these shared settings, and MaxPeriods and
 * MaxOffsetPeriods report the largest shelf sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.ManagementCabinet.Utility;

namespace PrivaVia.Product.F2.Common.ManagementCabinet.DTOs
{
    public class CabinetDTO
    {
        public string CabinetId { get; set; }

        public string Title { get; set; }
        
        public string Description { get; set; }
        
        public PeriodSize PeriodSize { get; set; }

        public List<ShelfDTO> Shelves { get; set; }

        //Used both for cabinet and shelfs
        public List<ClassificationDef> Classifications { get; set; }
        
        public bool ShowDelimiter { get; set; }

        public bool Reverse { get; set; }

        /// <summary>
        /// Null Shelves gives 0; otherwise this is the largest Periods count, so shelves with 3 and
        /// 5 periods give 5.
        /// </summary>
        public int MaxPeriods => Shelves == null ? 0 : Shelves.Max(s => s.Periods.Count);

        public int MaxOffsetPeriods => Shelves == null ? 0 : Shelves.Max(s => s.OffsetPeriods.Count);

        public List<CabinetAlternativeDTO> CabinetAlternatives { get; set; }

        /// <summary>
        /// Passes the cabinet's PeriodSize, Classifications and Reverse to every shelf, so all
        /// shelves are built under the same settings.
        /// </summary>
        public void MkCabinet(bool removeElements, DayOfWeek firstDayOfWeek, System.Globalization.CalendarWeekRule calendarWeekRule, DateTime? startDate = null)
        {
            foreach (var shelf in Shelves)
            {
                shelf.MkShelf(PeriodSize, Classifications, Reverse, firstDayOfWeek, calendarWeekRule, startDate);
                // Elements are cleared only after MkShelf has run, so the shelf is built from them
                // before they are dropped.
                if (removeElements)
                    shelf.Elements = null;
            }
        }
    }
}
