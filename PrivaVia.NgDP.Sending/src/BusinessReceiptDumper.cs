/*
 * Implements the receipt-sending contract by serializing the receipt to XML and saving it on the
 * desktop rather than posting it; the configuration goes unused.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace PrivaVia.NgDP.Sending
{
	public class BusinessReceiptDumper : IBusinessReceiptSender
	{
		public Task SendAsync(ReceiptCommand businessReceipt, ISendConfiguration sendConfiguration)
		{
			string branchSerialized;

			using (StringWriter writer = new StringWriter())
			{
				PrivaVia.Utility.XmlSerializerSingleton.Serialize(writer, businessReceipt);
				branchSerialized = writer.ToString();
			}

			string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

			// WriteAllText replaces any earlier dump, so only the latest receipt survives.
			File.WriteAllText(Path.Combine(desktopPath, "NgDP receipt dump.txt"), branchSerialized);

			return Task.CompletedTask;
		}
	}
}
