/*
 * Contract for delivering a receipt command using a given send configuration.
 */
using System.Threading.Tasks;

namespace PrivaVia.NgDP.Sending
{
	public interface IBusinessReceiptSender
	{
		Task SendAsync(ReceiptCommand businessReceipt, ISendConfiguration sendConfiguration);
	}
}
