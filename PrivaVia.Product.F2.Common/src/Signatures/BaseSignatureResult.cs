/*
 * Shared result shape for signature calls: a list of signatures plus a mail content string.
 */
namespace PrivaVia.Product.F2.Common.Signatures
{
    using System.Collections.Generic;

    public class BaseSignatureResult
    {
        public List<SignatureDTO> Signatures { get; set; }
        public string MailContent { get; set; }
    }
}
