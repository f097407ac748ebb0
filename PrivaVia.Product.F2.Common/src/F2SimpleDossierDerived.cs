using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// A simple dossier with the few values that lists show beside it, read from the dossier's
    /// F2Dossier row, its node and its last editor.
    /// </summary>
    [Serializable]
    public class F2SimpleDossierDerived : F2SimpleDossier
    {
        [Mapping(Field.Derived, Sql = "select DocumentNumber from F2Dossier where F2Dossier.nodeId = EsdhDossierBase.nodeId")]
        public long DocumentNumber { get; set; }

        [Mapping(Field.Derived, Sql = "select Archived from F2Dossier where F2Dossier.nodeId = EsdhDossierBase.nodeId")]
        public bool? Archived { get; set; }

        [Mapping(Field.Derived, Sql = "select created from node createdNode where createdNode.id = EsdhDossierBase.nodeId")]
        public DateTime CreatedDate { get; set; }

        [Mapping(Field.Derived, Sql = "select name from Employees where staffid = EsdhDossierBase.LastUpdatedBy")]
        public string LastUpdatedByUserName { get; set; }
    }
}
