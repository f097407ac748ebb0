/*
 * Data holder for out-of-office settings; the constructor copies each argument into its settable
 * property.
 */
using System;

namespace PrivaVia.CMail
{
	public class CMailOutOfOffice
	{
		public bool Enabled { get; set; }
		public DateTime? StartDate { get; set; }
		public DateTime? EndDate { get; set; }
		public string Message { get; set; }
		public CMailOutOfOffice(bool enabled, DateTime? startDate, DateTime? endDate, string message)
		{
			Enabled = enabled;
			StartDate = startDate;
			EndDate = endDate;
			Message = message;
		}
	}
}
