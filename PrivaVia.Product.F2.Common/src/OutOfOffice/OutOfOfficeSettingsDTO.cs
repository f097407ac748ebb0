/*
 * Out-of-office settings: a message, optional start and end dates, and an enabled flag.
 */
using System;

namespace PrivaVia.Product.F2.Common.OutOfOffice
{
	public class OutOfOfficeSettingsDTO
	{
		public string Message { get; set; }
		public DateTime? StartDate { get; set; }
		public DateTime? EndDate { get; set; }
		public bool Enabled { get; set; }
	}
}
