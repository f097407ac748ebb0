using System.Collections.Generic;
using PrivaVia.F2;
using PrivaVia.Database;
using PrivaVia;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat;
using PrivaVia.Product.F2.Common.Artifacts;
using PrivaVia.Product.F2.Common.Impersonation;
using PrivaVia.Product.F2.Common.Interfaces;
using PrivaVia.F2.SelfService.Interface;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    /// <summary>
    /// Describes a person or entity acting as secretariat in a given situation
    /// </summary>
    public interface ISecretariatActor
    {
        /// <summary>
        /// The ID of the document this actor represents
        /// </summary>
        int? DocId { get; }
        /// <summary>
        /// Name of the actor
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The ID of the Secretariat entity the actor represents
        /// </summary>
        long? SecretariatId { get; set; }
        /// <summary>
        /// The current location of the actor in the secretariat ( de.secretariaat)
        /// </summary>
        SecretariatLocation CurrentSecretariatLocation { get; set; }
        /// <summary>
        /// Whether the actor can set items as seen
        /// </summary>
        bool CanSetSeen { get; }
        /// <summary>
        /// Whether the actor can approve an approval flow and see that it returns to the next item
        /// </summary>
        bool CanApproveAndReturn { get; }
        /// <summary>
        /// Checks whether the actor can handle approvals on behalf of the secretariat manager, based on the given onBehalfOf-rights
        /// </summary>
        /// <param name="onBehalfOfApprovalsRights">The current onBehalfOf-rights</param>
        /// <returns>Whether the actor can handle approvals on behalf of the secretariat manager</returns>
        bool CanHandleApprovalsOnBehalfOfSecretariatManager(List<OnBehalfOfApprovalsAccessRight> onBehalfOfApprovalsRights);
    }
}
