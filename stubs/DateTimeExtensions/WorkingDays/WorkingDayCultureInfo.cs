// A small replacement for DateTimeExtensions (working days), written from the project's calls.
using System;
using System.Globalization;
using DateTimeExtensions.WorkingDays.CultureStrategies;

namespace DateTimeExtensions.WorkingDays
{
    /// <summary>A culture's name and the means to find its holidays.</summary>
    public class WorkingDayCultureInfo
    {
        public WorkingDayCultureInfo() : this(CultureInfo.CurrentCulture.Name, null)
        {
        }

        public WorkingDayCultureInfo(string name, string regionName)
        {
            Name = name;
            RegionName = regionName;
        }

        public string Name { get; }

        /// <summary>A part of the country with holidays of its own; null for the whole country.</summary>
        public string RegionName { get; }

        /// <summary>Finds the holiday strategy for a culture name and region name; replaceable.</summary>
        public Func<string, string, IHolidayStrategy> LocateHolidayStrategy { get; set; } = HolidayStrategies.ForCulture;
    }
}
