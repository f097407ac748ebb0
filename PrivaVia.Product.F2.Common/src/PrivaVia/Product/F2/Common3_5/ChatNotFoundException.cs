/*
 * Exception raised for a missing chat, with an optional message.
 */
using System;

namespace PrivaVia.Product.F2.Common3_5
{
	public class ChatNotFoundException : ApplicationException
	{
		public ChatNotFoundException()
		{}

		public ChatNotFoundException(string msg) : base(msg)
		{}
	}
}
