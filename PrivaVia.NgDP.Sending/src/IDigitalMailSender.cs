/*
 * Contract for sending a digital mail and asynchronously returning its receipt.
 */
using System.Threading.Tasks;
using static PrivaVia.NgDP.DigitalMail;

namespace PrivaVia.NgDP.Sending
{
	public interface IDigitalMailSender
	{
		Task<Receipt> Send(DigitalMail digitalMail, ISendDigitalMailConfiguration digitalMailAppSettings);
	}
}
