/*
 * Carries the title supplied when a new signature is added.
 */
using System;
namespace PrivaVia.Product.F2.Common.Signatures
{
    public class AddSignatureArgument
    {
        public String Title { get; set; }
    }
}
