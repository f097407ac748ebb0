

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Constants are compiled into every calling assembly, so a change only takes effect after
    /// callers are rebuilt. With all flags false, every check runs.
    /// </summary>
    public static class SolutionSettings
    {     
        /// <summary>
        /// Is true when compiling Debug version
        /// </summary>
        public const bool IsDevel = false; // DEBUG
        /// <summary>
        /// Skip password check
        /// </summary>
        public const bool NoPasswordCheck = false;
        /// <summary>
        /// Skip version check
        /// </summary>
        public const bool NoVersionCheck = false;
        /// <summary>
        /// Skip license check
        /// </summary>
        public const bool NoLicenseVerification = false;
        /// <summary>
        /// Do not clear all cache items at startup
        /// </summary>
        public const bool NoClearCacheOnStartUp = false;
    }

}
