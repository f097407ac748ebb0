namespace PrivaVia.Product.F2.Common.SharedServices
{
    /// <summary>
    /// Asks where a dossier stands for the current user.
    /// </summary>
    public class DossierLocationStatusArgs
    {
        public long DossierNodeId { get; set; }
    }
}
