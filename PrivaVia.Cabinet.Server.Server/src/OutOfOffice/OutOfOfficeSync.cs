/*
 * Plain data holder that pairs a mailbox's out-of-office state with a queue id and a handled flag;
 * it has no behaviour.
 */
namespace PrivaVia.Cabinet.Server.Server.OutOfOffice
{
	public class OutOfOfficeSync
	{
		#region Properties

		public string Mailbox { get; set; }

		public bool Enabled { get; set; }

		public string Message { get; set; }

		public long QueueId { get; set; }

		public bool Handled { get; set; }

		#endregion Properties

		#region Constructor

		public OutOfOfficeSync()
		{
		}

		#endregion Constructor

	}
}
