using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// A dossier read from its base row only (EsdhDossierBase and node), for lists and lookups
    /// that need no F2Dossier row.
    /// </summary>
    [Serializable]
    public class F2SimpleDossier : DossierBase
    {
        /// <summary>
        /// The dossier's number, from its F2Dossier row; null when it has none.
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "(select F2Dossier.DocumentNumber from F2Dossier where F2Dossier.NodeId = EsdhDossierBase.NodeId)")]
        public long? DocumentNumber { get; set; }
    }
}
