using PrivaVia.Log;
using System;

namespace PrivaVia.CMail
{
    /// <summary>
    /// Start is nullable; the meeting writers read Start.Value, which throws when it is unset.
    /// </summary>
    public interface ICMCalendarItem : IDisposable
    {
        /// <summary>
        /// Uniq ID for mail in store/repository
        /// </summary>
        string MailUniqueId { get; }

        /// <summary>
        /// Gets or sets the start date-time of the appointment
        /// </summary>
        DateTime? Start { get; set; }
    }
}
