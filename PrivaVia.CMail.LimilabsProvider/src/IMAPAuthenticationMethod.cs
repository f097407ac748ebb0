/*
 * Names six IMAP authentication choices: BestMethod plus five specific schemes, among them Cram,
 * PlainText, OAuth, OAuth2 and NTLM.
 */
using PrivaVia.CMail;
using PrivaVia.Log;
using Limilabs.Client.IMAP;
using Limilabs.Client.IMAP.Responses;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;
using static PrivaVia.Log.LoggerTextWriterTraceListener;
using RLog = PrivaVia.Common.CMail.CustomLimilabsMailLogger;
using PrivaVia.Utility;

namespace PrivaVia.CMail.LimilabsProvider
{
	internal enum IMAPAuthenticationMethod
	{
		BestMethod,
		Cram,
		PlainText,
		OAuth,
		OAuth2,
		NTLM
	}
}
