/*
 * Serializable application exception that carries either the default message or the caller's text
 * unchanged. Nothing here checks any address.
 */
using System;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
	public class MalformedEmailException : System.ApplicationException
	{
		public MalformedEmailException(){}
		public MalformedEmailException(string msg) : base (msg) {}

        protected MalformedEmailException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
        }
	}
}
