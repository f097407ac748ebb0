// A small replacement for Limilabs Mail.dll, written from the project's calls: how signed mail is read.
namespace Limilabs.Mail
{
	public class MimeConfiguration
	{
		public SMIMEConfiguration SMIMEConfiguration { get; } = new SMIMEConfiguration();
	}

	public class SMIMEConfiguration
	{
		/// <summary>When set, an opaque-signed mail (application/pkcs7-mime) is read as the mail it signs.</summary>
		public bool ExtractSignedAutomatically { get; set; } = true;
	}

	/// <summary>Protocol logging: while enabled, each line sent or received goes to System.Diagnostics.Trace under the category "Mail.dll".</summary>
	public static class Log
	{
		public static bool Enabled { get; set; }

		internal static void WriteLine(string message)
		{
			if (Enabled)
				System.Diagnostics.Trace.WriteLine(message, "Mail.dll");
		}
	}
}
