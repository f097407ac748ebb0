using System.Collections.Generic;
using PrivaVia.Product.F2.Common.DossierOperations;
using static PrivaVia.Product.F2.Common.Versions;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    /// <summary>
    /// Used to create a copy of a dossier in a case.
    /// </summary>
    public class CopyDossierToCaseArgs : ReplayableCaseActionArgs
    {
        /// <summary>
        /// Ties these args to the CopyDossierToCase replay action.
        /// </summary>
        public CopyDossierToCaseArgs() : base(ReplayActionsEnum.CopyDossierToCase) { }

        /// <summary>
        /// The node id of the dossier that is being copies.
        /// </summary>
        public long DossierNodeId { get; set; }

        /// <summary>
        /// The title of the dossier being copied.
        /// </summary>
        public string DossierTitle { get; set; } // cache - only for performance

        /// <summary>
        /// The title of the case to which the dossier is being copied.
        /// </summary>
        public string CaseTitle { get; set; } // cache - only for performance

        /// <summary>
        /// The F2 case number where the dossier is being copied.
        /// </summary>
        public string F2CaseNumber { get; set; }

        /// <summary>
        /// When set, the copy is created without a case copy id.
        /// </summary>
        public bool DoNotSetCaseCopyId { get; set; }

        public F2Dossier.SecurityGroupActions SecurityGroupAction { get; set; }

        /// <summary>
        /// A temporary property used when moving / copying dossiers. The new dossier must be created with the new security group and this property value is used when that dossier is created.
        /// </summary>
        public List<NodeAccess> NewDossierSecurityGroups { get; set; }
    }
}
