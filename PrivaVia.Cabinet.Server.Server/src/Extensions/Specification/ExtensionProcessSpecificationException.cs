using System;
namespace PrivaVia.Cabinet.Server.Server.Extensions.Specification {
    /// <summary>
    /// Exception class to use for exceptions related to the Extension process specification mechanism.
    /// 
    /// NOTE: This might seem like an extreme measure, but the presense of the exception allows the
    /// caller to differentiate between exceptions resulting from such issues and generic mapping exceptions.
    /// </summary>
    public class ExtensionProcessSpecificationException : Exception {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="msg">Exception message.</param>
        public ExtensionProcessSpecificationException(string msg) : base(msg) {
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="msg">Exception message.</param>
        /// <param name="ex">Reference to inner exception.</param>
        public ExtensionProcessSpecificationException(string msg, Exception ex) : base(msg, ex) {
        }
    }
}
