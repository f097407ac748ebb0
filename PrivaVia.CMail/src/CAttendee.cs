/*
 * Holds one meeting attendee's details, fixed once the constructor sets them, and renders them as
 * a single iCalendar ATTENDEE property. The property lists the individual user type, a PARTSTAT
 * for accepted, declined or tentative answers, a role for optional attendees, then the quoted name
 * and a mailto address.
 */
using System;

namespace PrivaVia.CMail
{
	public class CAttendee
	{

		public DateTime? LastResponseTime
		{
			get;
			private set;
		}

		public CMeetingResponseType? ResponseType { get; private set; }

		public string SMTPAddress
		{
			get;
			private set;
		}

		public string Name { get; private set; }
		public bool Optional { get; private set; }

		public string ICalText
		{
			get
			{
				string icalText = string.Format("ATTENDEE;CUTYPE=INDIVIDUAL;");
				// Zero and unrecognised response types add no PARTSTAT.
				if (ResponseType.HasValue && (int)ResponseType != 0)
				{
					if (ResponseType == CMeetingResponseType.Accept)
						icalText += string.Format("PARTSTAT=ACCEPTED;");
					else if (ResponseType == CMeetingResponseType.Decline)
						icalText += string.Format("PARTSTAT=DECLINED;");
					else if (ResponseType == CMeetingResponseType.Tentative)
						icalText += string.Format("PARTSTAT=TENTATIVE;");
				}
				if (Optional)
					icalText += "ROLE=OPT-PARTICIPANT;";
				// The name goes inside quotes as given, RSVP is requested for every attendee, and
				// the mailto address after the colon is the property value.
				icalText += string.Format("CN=\"{0}\";RSVP=TRUE:mailto:{1}", Name, SMTPAddress);
				// Long lines are folded before being returned, so callers receive ready-to-write
				// text.
				icalText = CMMetingItem.FoldICalLine(icalText);
				return icalText;
			}
		}

		public CAttendee(string name, string smtpAddress, DateTime? lastResponseTime, CMeetingResponseType? responseType, bool optional)
		{
			Name = name;
			SMTPAddress = smtpAddress;
			LastResponseTime = lastResponseTime;
			ResponseType = responseType;
			Optional = optional;
		}
	}
}
