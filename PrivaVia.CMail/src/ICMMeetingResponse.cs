/*
 * Contract for a meeting response: a meeting item carrying an iCalendar recurrence ID.
 */
namespace PrivaVia.CMail
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/cc765844.aspx
    /// </summary>
    public interface ICMMeetingResponse : ICMMeetingItem, ICMMail
    {
        string ICalRecurrenceId { get; }
    }
}
