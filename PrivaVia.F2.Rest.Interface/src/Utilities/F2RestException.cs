using System;
using System.Net;

namespace PrivaVia.F2.Rest.Interface.Utilities
{
    /// <summary>
    /// A failure of the REST API, with the HTTP status and the error document that go with it.
    /// </summary>
    public class F2RestException : Exception
    {
        public HttpStatusCode StatusCode { get; }
        public Error Error { get; }

        public F2RestException(HttpStatusCode statusCode, Error error, Exception innerException)
            : base(error?.Message ?? innerException?.Message, innerException)
        {
            StatusCode = statusCode;
            Error = error;
        }
    }
}
