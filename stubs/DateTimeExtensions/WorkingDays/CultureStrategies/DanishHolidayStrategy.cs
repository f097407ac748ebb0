// A small replacement for DateTimeExtensions (working days), written from the project's calls.
namespace DateTimeExtensions.WorkingDays.CultureStrategies
{
    /// <summary>The Danish public holidays (Store bededag was abolished after 2023).</summary>
    public class DanishHolidayStrategy : HolidayStrategyBase
    {
        public DanishHolidayStrategy()
        {
            InnerHolidays.Add(new FixedHoliday("Nytårsdag", new DayInYear(1, 1)));
            InnerHolidays.Add(new EasterBasedHoliday("Skærtorsdag", -3));
            InnerHolidays.Add(new EasterBasedHoliday("Langfredag", -2));
            InnerHolidays.Add(new EasterBasedHoliday("Påskedag", 0));
            InnerHolidays.Add(new EasterBasedHoliday("2. påskedag", 1));
            InnerHolidays.Add(new EasterBasedHoliday("Store bededag", 26, 2023));
            InnerHolidays.Add(new EasterBasedHoliday("Kristi himmelfartsdag", 39));
            InnerHolidays.Add(new EasterBasedHoliday("Pinsedag", 49));
            InnerHolidays.Add(new EasterBasedHoliday("2. pinsedag", 50));
            InnerHolidays.Add(new FixedHoliday("Juledag", new DayInYear(12, 25)));
            InnerHolidays.Add(new FixedHoliday("2. juledag", new DayInYear(12, 26)));
        }
    }
}
