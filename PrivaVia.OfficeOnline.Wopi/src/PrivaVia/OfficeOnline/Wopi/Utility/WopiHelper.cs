namespace PrivaVia.OfficeOnline.Wopi.Utility
{
    /// <summary>
    /// Names shared by the WOPI host and the working documents that the office-online editor holds.
    /// </summary>
    public static class WopiHelper
    {
        /// <summary>
        /// Host name stored on the working documents of the office-online editor, so they are told
        /// apart from the working documents of the desktop clients.
        /// </summary>
        public const string WopiWorkingDocumentHostName = "WOPI";
    }
}
