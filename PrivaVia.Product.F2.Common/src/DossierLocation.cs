namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// A place where a dossier stands for a user or unit (table DossierLocation, column location).
    /// </summary>
    public class DossierLocation
    {
        /// <summary>
        /// The numbers are the stored location values: 1 inbox, 2 desktop, 3 archive.
        /// </summary>
        public enum Locations
        {
            Inbox = 1,
            Desktop = 2,
            View = Desktop,
            Archive = 3,
            Archived = Archive,
            Bin = 4,
            Outbox = 5,
            SentOrDone = 6,
            DeletedForMe = 7,
        }
    }
}
