/*
 * Request payload holding the reminders to update.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Reminder
{
	public class UpdateF2RemindersArgs
	{
		public List<F2Reminder> Reminders { get; set; }
	}
}
