/*
 * Error is the failure kind of IError: IsAnError is always true, and Message comes from a string
 * or an exception.
 */
namespace PrivaVia.Functional
{
    /// <summary>
    /// Represents an error
    /// </summary>
    public struct Error : IError
    {
        public string Message { get; }

        public bool IsAnError => true;

        public Error(string errorMessage) => Message = errorMessage;
        public Error(System.Exception exception) : this(exception.Message) { }
    }
}
