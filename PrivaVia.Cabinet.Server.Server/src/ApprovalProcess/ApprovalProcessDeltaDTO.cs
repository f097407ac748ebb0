/*
 * Carries one change to a dossier's approval process, stamped with the dossier's last-modified
 * time. A modification holds the whole process object. A delete holds only the dossier node id,
 * and IsModified is false because the process is null.
 */
using PrivaVia.Product.F2.Common.ApprovalProcess;
using System;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    public class ApprovalProcessDeltaDTO
    {
        public long DossierNodeId
        {
            get
            {
                // A delete delta has no process object, so the id comes from the stored field. A
                // modified delta reads the id from the process itself.
                return IsModified ? ApprovalProcess.DossierNodeId : _dossierNodeId;
            }
        }

        public DateTime DossierLastModified { get; private set; }

        public ApprovalProcessDTO ApprovalProcess { get; private set; }
        public bool IsModified { get { return ApprovalProcess != null; } }

        public ApprovalProcessDeltaDTO(ApprovalProcessDTO approvalProcess, DateTime dossierLastModified)
        {
            DossierLastModified = dossierLastModified;
            ApprovalProcess = approvalProcess;
        }

        //Used for delete
        public ApprovalProcessDeltaDTO(long dossierNodeId, DateTime dossierLastModified)
        {
            _dossierNodeId = dossierNodeId;
            DossierLastModified = dossierLastModified;
        }

        private long _dossierNodeId;
    }
}
