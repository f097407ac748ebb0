namespace PrivaVia.Product.F2.Common
{ 
    /// <summary>
    /// Result of a download check.
    /// </summary>
    public struct CheckDownloadResult
    {
        /// <summary>
        /// A plain struct, so an unset result has level 0 and a null proxy.
        /// </summary>
        public int CompressionLevel;
        public string ProxyServer;
    }
}
