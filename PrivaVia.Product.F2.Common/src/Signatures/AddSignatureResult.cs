/*
 * Extends the base signature result with a 64-bit id for the new signature.
 */
using System;
namespace PrivaVia.Product.F2.Common.Signatures
{
    public class AddSignatureResult : BaseSignatureResult
    {
        public Int64 NewSignatureId { get; set; }
    }
}
