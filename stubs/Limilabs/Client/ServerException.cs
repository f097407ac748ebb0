// A small replacement for Limilabs Mail.dll, written from the project's calls: errors of a mail server or of the connection to it.
using System;
using Limilabs.Client.IMAP.Responses;

namespace Limilabs.Client
{
	public class ServerException : Exception
	{
		public ServerException(string message, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}

namespace Limilabs.Client.IMAP
{
	/// <summary>The server answered NO or BAD; Response.Message is the text after the status word, e.g. "[INUSE] try later".</summary>
	public class ImapResponseException : ServerException
	{
		public ImapResponseException(ImapResponse response, Exception innerException = null)
			: base(response.Message, innerException)
		{
			Response = response;
		}

		public ImapResponse Response { get; }
	}
}

namespace Limilabs.Client.IMAP.Responses
{
	public class ImapResponse
	{
		public ImapResponse(string message)
		{
			Message = message;
		}

		public string Message { get; }
	}
}
