// A small replacement for EmailValidation, written from the project's calls.
namespace EmailValidation
{
    /// <summary>The outcome of a validation: the error code and the index of the offending character.</summary>
    public struct EmailValidationError
    {
        public EmailValidationError(EmailValidationErrorCode code, int errorIndex)
        {
            Code = code;
            ErrorIndex = errorIndex;
        }

        public EmailValidationErrorCode Code { get; }

        public int ErrorIndex { get; }
    }
}
