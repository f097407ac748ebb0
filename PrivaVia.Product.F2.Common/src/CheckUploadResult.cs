namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Result of an upload check.
    /// </summary>
    public struct CheckUploadResult
    {
        public int CompressionLevel;
        public bool Error;
        public bool Warning;
        /// <summary>
        /// These arrays are null in a default struct, so check before enumerating them.
        /// </summary>
        public string[] ErrorMessages;
        public string[] WarningMessages;
    }
}
