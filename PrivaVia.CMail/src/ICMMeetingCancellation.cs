/*
 * Contract for a meeting cancellation: a meeting item that also carries an iCalendar recurrence
 * ID.
 */
namespace PrivaVia.CMail
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/cc765965.aspx
    /// </summary>
    public interface ICMMeetingCancellation : ICMMeetingItem, ICMMail
    {
        string ICalRecurrenceId { get; }
    }
}
