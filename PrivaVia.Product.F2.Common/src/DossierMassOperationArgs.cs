using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Identifies one dossier, by node id, title and document number, for a mass operation.
    /// </summary>
    [Serializable]
    public class DossierMassOperationArgs : INodeMassOperationArgs
    {
        public long NodeId { get; set; }
        public string DossierTitle { get; set; }
        public long DocumentNumber { get; set; }
    }
}
