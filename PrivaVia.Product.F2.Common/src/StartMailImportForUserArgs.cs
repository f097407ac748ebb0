/*
 * Carries the user document id that a mail import is started for.
 */
namespace PrivaVia.Product.F2.Common
{
    public class StartMailImportForUserArgs
    {
        public int UserDocId { get; set; }
    }
}
