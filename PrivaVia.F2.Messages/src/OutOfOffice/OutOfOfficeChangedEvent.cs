/*
 * Out-of-office settings for one mail server account: an on/off flag, optional start and end dates
 * and the message text. All are set by one constructor and stay writable afterwards.
 */
using System;

namespace PrivaVia.F2.Messages.OutOfOffice
{
    public class OutOfOfficeChangedEvent
    {
        public OutOfOfficeChangedEvent(string mailServerAccountId, bool enabled, DateTime? startDate, DateTime? endDate, string message)
        {
            MailServerAccountId = mailServerAccountId;
            Enabled = enabled;
            StartDate = startDate;
            EndDate = endDate;
            Message = message;
        }

        public string MailServerAccountId { get; set; }
        public bool Enabled { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Message { get; set; }
    }
}
