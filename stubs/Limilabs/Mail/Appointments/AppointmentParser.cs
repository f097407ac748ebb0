// A small replacement for Limilabs Mail.dll's appointment reader, written from the project's calls:
// reads the first VEVENT of iCalendar (RFC 5545) text. No served iCalendar package restores here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Limilabs.Mail.Appointments
{
	public class AppointmentParser
	{
		/// <summary>The appointment of the text; its Event is null when the text holds no VEVENT.</summary>
		public Appointment Parse(string ics)
		{
			// Unfold: a line that starts with a space or tab continues the line before.
			var lines = Regex.Replace(ics, @"\r?\n[ \t]", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
			Event e = null;
			foreach (var line in lines)
			{
				if (line == "BEGIN:VEVENT" && e == null) { e = new Event { Participants = new List<Person>() }; continue; }
				if (line == "END:VEVENT" && e != null) break;
				if (e == null) continue;
				var colon = IndexOutsideQuotes(line, ':');
				if (colon < 0) continue;
				var head = line.Substring(0, colon).Split(';');
				var value = line.Substring(colon + 1);
				var parameters = head.Skip(1).Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
					.ToDictionary(p => p[0].ToUpperInvariant(), p => p[1].Trim('"'));
				switch (head[0].ToUpperInvariant())
				{
					case "ORGANIZER": e.Organizer = NewPerson(parameters); break;
					case "ATTENDEE": e.Participants.Add(NewPerson(parameters)); break;
					case "LOCATION": e.Location = Unescape(value); break;
					case "DESCRIPTION": e.Description = Unescape(value); break;
					case "DTSTART": e.Start = ParseDate(value); break;
					case "DTEND": e.End = ParseDate(value); break;
				}
			}
			return new Appointment { Event = e };
		}

		static Person NewPerson(Dictionary<string, string> parameters) =>
			new Person { Cn = parameters.TryGetValue("CN", out var cn) ? cn : null };

		static int IndexOutsideQuotes(string s, char c)
		{
			var quoted = false;
			for (var i = 0; i < s.Length; i++)
			{
				if (s[i] == '"') quoted = !quoted;
				else if (s[i] == c && !quoted) return i;
			}
			return -1;
		}

		static string Unescape(string value) =>
			Regex.Replace(value, @"\\([\\;,nN])", m => m.Groups[1].Value == "n" || m.Groups[1].Value == "N" ? "\n" : m.Groups[1].Value);

		/// <summary>
		/// A time ending in Z is UTC, a date alone is midnight; any other time (floating, or with a
		/// TZID) is read as local time. The result is UTC.
		/// </summary>
		static DateTime? ParseDate(string value)
		{
			var utc = value.EndsWith("Z");
			var text = value.TrimEnd('Z');
			if (!DateTime.TryParseExact(text, new[] { "yyyyMMdd'T'HHmmss", "yyyyMMdd'T'HHmm", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
				return null;
			return utc ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : DateTime.SpecifyKind(date, DateTimeKind.Local).ToUniversalTime();
		}
	}
}
