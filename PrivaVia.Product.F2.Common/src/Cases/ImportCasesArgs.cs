/*
 * Carries exported case content as bytes, plus the user's confirmation flag.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class ImportCasesArgs : IUserConfirmationArgs
    {
        public byte[] CaseExportIdContent { get; set; }
        public bool Confirmed { get; set; }
    }
}
