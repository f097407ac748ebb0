/*
 * Serializable application exception that carries either the default message or the caller's text
 * unchanged. Nothing here parses any URL.
 */
using System;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
	public class MalformedUrlException : System.ApplicationException
	{
		public MalformedUrlException(){}
		public MalformedUrlException(string msg) : base (msg) {}

        protected MalformedUrlException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
        }
	}
}
