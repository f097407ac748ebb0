using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// The mail options of a dossier (one row per dossier): whether it is sent securely. The
    /// format of each attached document is a DocumentFormatOptions row under it.
    /// </summary>
    [Serializable]
    [Relation("DossierMailOptions")]
    public class DossierMailOptions : GenericBase
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public long Dossier_NodeId { get; set; }

        public bool SecureSend { get; set; }

        public DossierMailOptions()
        {
        }

        public DossierMailOptions(long dossier_NodeId, bool secureSend)
        {
            Dossier_NodeId = dossier_NodeId;
            SecureSend = secureSend;
        }

        public void UpdateMailOptions(bool secureSend)
        {
            SecureSend = secureSend;
        }
    }
}
