/*
 * Flag set of signature contexts; each value is its own bit, so contexts combine with OR.
 */
using System;

namespace PrivaVia.Product.F2.Common.Signatures
{
    [Flags]
    public enum SignatureTypes
    {
        None = 0x1,
        NewDossier = 0x2,
        ReplyForwardDossier = 0x4,
        TouchNewDossier = 0x8,
        TouchReplyForwardDossier = 0x10
    }
}
