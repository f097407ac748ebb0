using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Signals invalid extension search data mapping configuration; the message and any inner
    /// exception pass straight to Exception unchanged.
    /// </summary>
    public class ExtensionSearchDataMappingConfigurationException : Exception
    {
        /// <summary>
        /// Constructs
        /// </summary>
        /// <param name="msg">Exception message</param>
        public ExtensionSearchDataMappingConfigurationException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Constructs
        /// </summary>
        /// <param name="msg">Exception message</param>
        /// <param name="innerException">Inner exception</param>
        public ExtensionSearchDataMappingConfigurationException(string msg, Exception innerException) : base(msg, innerException)
        {
        }
    }
}
