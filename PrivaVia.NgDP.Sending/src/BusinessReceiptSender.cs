/*
 * Sends a receipt command by building a one-use ReceiptCommandPoster and returning its post task.
 */
using System.Threading.Tasks;

namespace PrivaVia.NgDP.Sending
{
	public class BusinessReceiptSender : IBusinessReceiptSender
	{
		public Task SendAsync(ReceiptCommand businessReceipt, ISendConfiguration sendConfiguration)
		{
			var poster = new ReceiptCommandPoster(businessReceipt, sendConfiguration);
			return poster.Post();
		}
	}
}
