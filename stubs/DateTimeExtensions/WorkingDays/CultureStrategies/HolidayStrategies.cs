// A small replacement for DateTimeExtensions (working days), written from the project's calls.
namespace DateTimeExtensions.WorkingDays.CultureStrategies
{
    /// <summary>
    /// The holiday calendars known here: Danish ("da-DK", "da"). Any other culture, the invariant
    /// one included, gets no holidays, so only its weekdays off count.
    /// </summary>
    public static class HolidayStrategies
    {
        public static IHolidayStrategy ForCulture(string cultureName, string regionName)
        {
            return cultureName == "da-DK" || cultureName == "da" ? new DanishHolidayStrategy() : new HolidayStrategyBase();
        }
    }
}
