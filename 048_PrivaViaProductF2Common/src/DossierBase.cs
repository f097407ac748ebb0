using System;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// The dossier row shared by every kind of dossier; F2Dossier adds the F2 columns.
    /// </summary>
    [Serializable]
    [ProtoContract]
    [Relation("EsdhDossierBase", BaseTypeRelationColumn = "nodeId")]
    public abstract class DossierBase : NodeBase
    {
        [NonUIProperty]
        public DateTime LastUpdated { get; set; }

        [Mapping(Field.Ignored)]
        [NonUIProperty]
        public override NodeTypes NodeType { get => NodeTypes.EsdhDossier; }
    }
}
