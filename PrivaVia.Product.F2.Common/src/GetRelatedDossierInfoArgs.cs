namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Options for finding dossiers related to a given dossier; every flag defaults to false except
    /// IncludeIfDossierHasEditLock.
    /// </summary>
    public class GetRelatedDossierInfoArgs
    {
        /// <summary>
        /// The NodeId of the v_Dossier view that is the basis of the operations.
        /// </summary>
        public long DossierNodeId { get; set; }

        /// <summary>
        /// Set if closed dossiers also should be included.
        /// </summary>
        public bool IncludeClosed { get; set; }

        /// <summary>
        /// Also include the dossier as specified by the DossierNodeId
        /// </summary>
        public bool IncludeGivenDossier { get; set; }

        /// <summary>
        /// Used together with IncludeGivenDossier and returns the old control if it is set to true
        /// </summary>
        public bool IncludeGivenDossierControlOnly { get; set; }

        /// <summary>
        /// Include receiver registrations, which will then be considered as regular dossiers among the others to be closed.
        /// </summary>
        public bool IncludeReceiverRegistrations { get; set; }

        /// <summary>
        /// Include dossiers or receiver registrations that are on personal control.
        /// </summary>
        public bool IncludePersonalControl { get; set; }

        /// <summary>
        /// Include the dossiers that are in edit. Defaults to true.
        /// </summary>
        public bool IncludeIfDossierHasEditLock { get; set; } = true;

        /// <summary>
        /// Include all dossiers with read access for current user.
        /// </summary>
        public bool IncludeAllReadAccessDossiers { get; set; }

        /// <summary>
        /// If related to a Step, then also include attached dossiers
        /// </summary>
        public bool IncludeAttached { get; set; }
    }
}
