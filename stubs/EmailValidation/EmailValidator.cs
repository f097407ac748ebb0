// A small replacement for EmailValidation, written from the project's calls.
using System.Net;
using System.Net.Sockets;

namespace EmailValidation
{
    /// <summary>
    /// Checks an address against the RFC 5321/5322 syntax: a dot-atom or quoted-string local part
    /// of at most 64 characters, '@', and a host name of letter/digit/hyphen labels (each at most
    /// 63 characters, 253 in all) or an IP address literal in square brackets.
    /// </summary>
    public static class EmailValidator
    {
        private const string AtomSpecials = "!#$%&'*+-/=?^_`{|}~";

        /// <param name="allowInternational">Allows non-ASCII characters in the local part and in host labels.</param>
        /// <param name="allowTopLevelDomains">Allows a host name of a single label, as in "user@localhost".</param>
        public static bool TryValidate(string email, bool allowInternational, bool allowTopLevelDomains, out EmailValidationError error)
        {
            error = Validate(email, allowInternational, allowTopLevelDomains);
            return error.Code == EmailValidationErrorCode.None;
        }

        private static EmailValidationError Validate(string email, bool allowInternational, bool allowTopLevelDomains)
        {
            if (string.IsNullOrWhiteSpace(email))
                return Error(EmailValidationErrorCode.StringNullEmptyOrWhiteSpace, 0);
            if (email.Length > 254)
                return Error(EmailValidationErrorCode.LocalPartExceeds254Characters, 254);

            var index = 0;
            if (email[0] == '"')
            {
                index = 1;
                while (index < email.Length && email[index] != '"')
                {
                    var c = email[index];
                    if (c == '\\')
                    {
                        if (++index == email.Length)
                            break;
                        c = email[index];
                    }
                    if ((c < 32 && c != '\t') || c == 127 || (c > 127 && !allowInternational))
                        return Error(EmailValidationErrorCode.LocalPartContainsInvalidCharacter, index);
                    index++;
                }
                if (index >= email.Length)
                    return Error(EmailValidationErrorCode.LocalPartContainsUnterminatedQuote, 0);
                index++;
            }
            else
            {
                while (index < email.Length && email[index] != '@')
                {
                    var c = email[index];
                    var dotAllowed = index > 0 && email[index - 1] != '.';
                    if (c == '.' ? !dotAllowed : !IsAtomCharacter(c, allowInternational))
                        return Error(EmailValidationErrorCode.LocalPartContainsInvalidCharacter, index);
                    index++;
                }
                if (index > 0 && email[index - 1] == '.')
                    return Error(EmailValidationErrorCode.LocalPartContainsInvalidCharacter, index - 1);
            }

            if (index > 64)
                return Error(EmailValidationErrorCode.LocalPartExceeds64Characters, index);
            if (index == 0 || index == email.Length)
                return Error(EmailValidationErrorCode.LocalPartIncomplete, index);
            if (email[index] != '@')
                return Error(EmailValidationErrorCode.LocalPartContainsInvalidCharacter, index);

            var domainStart = ++index;
            if (index == email.Length)
                return Error(EmailValidationErrorCode.DomainIncomplete, index);
            if (email[index] == '[')
                return ValidateAddressLiteral(email, index);

            if (email.Length - domainStart > 253)
                return Error(EmailValidationErrorCode.DomainExceeds253Characters, domainStart);

            var labels = 0;
            while (true)
            {
                var labelStart = index;
                while (index < email.Length && email[index] != '.')
                {
                    var c = email[index];
                    var valid = char.IsLetterOrDigit(c) && (c < 128 || allowInternational)
                        || c == '-' && index > labelStart;
                    if (!valid)
                        return Error(EmailValidationErrorCode.DomainContainsInvalidCharacter, index);
                    index++;
                }
                if (index == labelStart)
                    return Error(EmailValidationErrorCode.DomainLabelIncomplete, index);
                if (email[index - 1] == '-')
                    return Error(EmailValidationErrorCode.DomainContainsInvalidCharacter, index - 1);
                if (index - labelStart > 63)
                    return Error(EmailValidationErrorCode.DomainLabelExceeds63Characters, labelStart);
                labels++;
                if (index == email.Length)
                    break;
                index++;
            }

            if (labels == 1 && !allowTopLevelDomains)
                return Error(EmailValidationErrorCode.DomainIncomplete, index);
            return Error(EmailValidationErrorCode.None, 0);
        }

        private static EmailValidationError ValidateAddressLiteral(string email, int index)
        {
            var close = email.IndexOf(']', index);
            if (close < 0)
                return Error(EmailValidationErrorCode.IPAddressLiteralMissingClosingSquareBrace, email.Length);

            var literal = email.Substring(index + 1, close - index - 1);
            var isIPv6 = literal.StartsWith("IPv6:", System.StringComparison.OrdinalIgnoreCase);
            var address = isIPv6 ? literal.Substring(5) : literal;
            var family = isIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
            // IPAddress.TryParse also takes shortened IPv4 forms such as "1.2", so four parts are required.
            if (!IPAddress.TryParse(address, out var parsed) || parsed.AddressFamily != family
                || !isIPv6 && address.Split('.').Length != 4)
                return Error(EmailValidationErrorCode.IPAddressLiteralIncomplete, index + 1);

            if (close + 1 < email.Length)
                return Error(EmailValidationErrorCode.UnexpectedCharactersAfterDomain, close + 1);
            return Error(EmailValidationErrorCode.None, 0);
        }

        private static bool IsAtomCharacter(char c, bool allowInternational)
        {
            if (c > 127)
                return allowInternational && !char.IsWhiteSpace(c) && !char.IsControl(c);
            return c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= '0' && c <= '9' || AtomSpecials.IndexOf(c) >= 0;
        }

        private static EmailValidationError Error(EmailValidationErrorCode code, int index)
        {
            return new EmailValidationError(code, index);
        }
    }
}
