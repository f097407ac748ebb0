
namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Fixed namespace strings. Changing them would break contracts that depend on these exact
    /// values.
    /// </summary>
    public static class F2ServiceConstants
    {
        /// <summary>
        /// Service namespace constant.
        /// </summary>
        public const string ServiceNamespace = "http://privavia.dk/webservices/cabinet";

        /// <summary>
        /// Error details namespace constant.
        /// </summary>
        public const string ErrorDetailsNamespace = "http://privavia.com/f2/errorhandling/2012/08/15";
    }
}
