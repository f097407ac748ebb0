using PrivaVia.ErrorHandling;

namespace PrivaVia.Product.F2.Common.ErrorHandling
{
    /// <summary>
    /// A dossier is not sent because some of its documents have no PDF version yet; sending again
    /// once they are made may succeed.
    /// </summary>
    public class PdfVersionOfAllDocumentsDoesNotExistException : ValidationException
    {
        public PdfVersionOfAllDocumentsDoesNotExistException(string msg) : base(msg) { }
    }
}
