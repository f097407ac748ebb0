/*
 * Returns the dossier together with a flag saying whether a version was created.
 */
namespace PrivaVia.Product.F2.Common.DossierOperations
{
    public class CreateNewDossierVersionResult
    {
        public bool VersionCreated { get; set; }

        public F2Dossier Dossier { get; set; }
    }
}
