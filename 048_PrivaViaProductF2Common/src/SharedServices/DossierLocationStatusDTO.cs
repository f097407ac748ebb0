namespace PrivaVia.Product.F2.Common.SharedServices
{
    /// <summary>
    /// Where a dossier stands for the current user, as IDossierLocationService reports it.
    /// </summary>
    public class DossierLocationStatusDTO
    {
    }
}
