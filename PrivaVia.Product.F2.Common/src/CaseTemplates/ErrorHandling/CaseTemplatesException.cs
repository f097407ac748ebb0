/*
 * Abstract base for case-template errors that derives from ValidationException and passes its
 * message and serialization constructors straight to the base.
 */
using PrivaVia.ErrorHandling;
using System;

namespace PrivaVia.Product.F2.Common.CaseTemplates.ErrorHandling
{
    [Serializable]
    public abstract class CaseTemplatesException : ValidationException
    {
        public CaseTemplatesException(string msg) : base(msg) { }

        /// <summary>
        /// Deserialization constructor that lets binary serialization rebuild this exception,
        /// matching the Serializable attribute.
        /// </summary>
        public CaseTemplatesException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
