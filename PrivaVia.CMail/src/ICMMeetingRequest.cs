/*
 * Contract for a meeting request: a meeting item that also reports whether it is an update and
 * carries an iCalendar recurrence ID.
 */
namespace PrivaVia.CMail
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/cc765925.aspx
    /// </summary>
    public interface ICMMeetingRequest : ICMMeetingItem, ICMMail
    {
        bool IsUpdate { get; }

        string ICalRecurrenceId { get; }
    }
}
