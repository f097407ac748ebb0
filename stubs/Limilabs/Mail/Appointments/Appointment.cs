// A small replacement for Limilabs Mail.dll's appointment classes, written from the project's calls.
using System;
using System.Collections.Generic;

namespace Limilabs.Mail.Appointments
{
	public class Appointment
	{
		public Event Event { get; set; }
	}

	public class Event
	{
		public Person Organizer { get; set; }
		public string Location { get; set; }
		public string Description { get; set; }
		public List<Person> Participants { get; set; }
		/// <summary>UTC.</summary>
		public DateTime? Start { get; set; }
		/// <summary>UTC.</summary>
		public DateTime? End { get; set; }
	}

	public class Person
	{
		/// <summary>The common name (CN).</summary>
		public string Cn { get; set; }
	}
}
