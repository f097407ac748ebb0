using PrivaVia.Ramone;

namespace PrivaVia.NgDP.Sending
{
	public abstract partial class SenderBase
	{
		/// <summary>
		/// Logs each request at Debug, with a CPR number at the end of the address censored (the
		/// contact look-up ends in one).
		/// </summary>
		protected RequestLogger RequestLogger => new EndsWithCPRRequestLogger(message => Logger.Debug(message));
	}
}
