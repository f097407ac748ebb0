using System;

namespace PrivaVia.Product.F2.Common.Requisitions {
    /// <summary>
    /// Flags enum: None is zero and All combines Dossier and Approval.
    /// </summary>
    [Flags]
    public enum AnswerType {
        None = 0,
        Dossier = 1,
        Approval = 2,
        All = Dossier | Approval,
        /// <summary>
        /// Answer kinds that are not picked as an answer: acceptance goes through SeeRequisition.
        /// </summary>
        Accepted = 4,
        NoiMinisterialDocumentAnswer = 8
    }
}
