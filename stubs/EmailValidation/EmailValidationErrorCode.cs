// A small replacement for EmailValidation, written from the project's calls.
namespace EmailValidation
{
    /// <summary>Why an address failed; None when it is valid.</summary>
    public enum EmailValidationErrorCode
    {
        None,
        StringNullEmptyOrWhiteSpace,
        /// <summary>The whole address is longer than 254 characters.</summary>
        LocalPartExceeds254Characters,
        LocalPartContainsUnterminatedQuote,
        LocalPartContainsInvalidCharacter,
        LocalPartIncomplete,
        LocalPartExceeds64Characters,
        DomainExceeds253Characters,
        DomainLabelExceeds63Characters,
        DomainContainsInvalidCharacter,
        DomainIncomplete,
        DomainLabelIncomplete,
        IPAddressLiteralIncomplete,
        IPAddressLiteralMissingClosingSquareBrace,
        UnexpectedCharactersAfterDomain,
    }
}
