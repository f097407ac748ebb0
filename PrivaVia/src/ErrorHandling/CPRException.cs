using System;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling
{
	/// <summary>
	/// Thrown when a cpr number is invalid
	/// </summary>
    [Serializable]
	public class CPRException : System.ApplicationException
	{
		/// <summary>
		/// No message is set; the base ApplicationException supplies its default text.
		/// </summary>
		public CPRException() {}
		public CPRException(string msg) : base (msg) {}
        protected CPRException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
        }
	}
}
