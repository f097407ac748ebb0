/*
 * Carries the raw PDF content of an approval process as bytes.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    public class ApprovalProcessPdf
    {
        public byte[] ApprovalProcessPdfContent { get; set; }

        public ApprovalProcessPdf()
        {
        }

    }
}
