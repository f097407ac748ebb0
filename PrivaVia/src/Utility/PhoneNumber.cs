namespace PrivaVia.Utility
{
    public class PhoneNumber
    {
        /// <summary>
        /// Digits with an optional leading "+", and spaces, hyphens or parentheses between them.
        /// </summary>
        public const string PhoneNumberRegexPattern = @"^\+?[0-9]([0-9 \-()]*[0-9])?$";

        public static bool IsValid(string value, ref string errorMessage) => StringUtility.Utility.IsValidPhoneNumber(value, ref errorMessage);
    }
}
