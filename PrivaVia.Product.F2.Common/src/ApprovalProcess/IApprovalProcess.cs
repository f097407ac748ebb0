/*
 * An abstract contract for an approval process: its id, dossier node, steps, responsible approver
 * and started flag. XmlInclude lets XmlSerializer handle ApprovalProcessBaseDTO instances wherever
 * this type is declared.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.ApprovalProcess;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    [XmlInclude(typeof(ApprovalProcessBaseDTO))]
    [System.Serializable]
    public abstract class IApprovalProcess
    {
        public abstract long IApprovalProcessId { get; }

        public abstract long DossierNodeId { get; set; }

        public abstract List<IApprovalStep> ApprovalSteps { get; }

        public abstract IApprover ApprovalResponsible { get; }

        public abstract bool Started { get; }
    }
}
