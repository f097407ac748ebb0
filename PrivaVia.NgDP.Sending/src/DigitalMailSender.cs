/*
 * Sends a digital mail through a new DigitalMailPoster and returns the task yielding its receipt.
 */
using System.Threading.Tasks;
using static PrivaVia.NgDP.DigitalMail;

namespace PrivaVia.NgDP.Sending
{
	public class DigitalMailSender : IDigitalMailSender
	{
		public Task<Receipt> Send(DigitalMail digitalMail, ISendDigitalMailConfiguration digitalMailAppSettings)
		{
			var poster = new DigitalMailPoster(digitalMail, digitalMailAppSettings);
			return poster.Post();
		}
	}
}
