/*
 * Writes the serialized mail to a fixed text file on the user's desktop instead of transmitting
 * it, then returns an already-completed receipt so callers go on as if it had been sent.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using static PrivaVia.NgDP.DigitalMail;
using PrivaVia.Log;

namespace PrivaVia.NgDP.Sending
{
	public class DigitalMailDumper : IDigitalMailSender
	{
		private static ILog Logger { get; } = LogManager.GetLogger(typeof(DigitalMailDumper));

		public Task<Receipt> Send(DigitalMail digitalMail, ISendDigitalMailConfiguration digitalMailAppSettings)
		{
			Logger.Info("Dumping memo to desktop.");
			string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			string filePath = Path.Combine(desktopPath, "NgDP memo dump.txt");

			string memoSerialized = digitalMail.SerializeToString();
			// The file name is fixed, so each dump overwrites the previous one.
			File.WriteAllText(filePath, memoSerialized);

			// No transmission took place, so the receipt holds only the default transmission id
			// and the current UTC time.
			return Task.FromResult(new Receipt { TransmissionId = default, TimeStamp = DateTime.UtcNow });
		}
	}
}
