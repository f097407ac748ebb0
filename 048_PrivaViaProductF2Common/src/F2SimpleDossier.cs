using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// A dossier read from its base row only (EsdhDossierBase and node), for lists and lookups
    /// that need no F2Dossier row.
    /// </summary>
    [Serializable]
    public class F2SimpleDossier : DossierBase
    {
    }
}
