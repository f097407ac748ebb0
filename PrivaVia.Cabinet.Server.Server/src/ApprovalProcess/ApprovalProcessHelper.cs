/*
 * Builds display initials. It uses the given initials when they hold visible text, otherwise
 * derives them from the name, giving an empty string when the name is null. Application settings
 * then truncate the result and may upper-case it.
 */
namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    // ReSharper disable once InconsistentNaming
    public static class ApprovalProcessHelper
    {
        public static string FormatInitials(string initials, string name)
        {
            var finalInitials = initials;
            
            if (string.IsNullOrWhiteSpace(initials))
                finalInitials = name == null ? string.Empty : StringUtility.Utility.GetInitials(name);

            // For example, with a max length of 3, "ABCD" becomes "ABC".
            if (finalInitials.Length > ApprovalProcessAppSettings.InitialsMaxLength)
                finalInitials = finalInitials.Substring(0, ApprovalProcessAppSettings.InitialsMaxLength);

            if (ApprovalProcessAppSettings.InitialsToUppercase)
                finalInitials = finalInitials.ToUpper();

            return finalInitials;
        }
    }
}
