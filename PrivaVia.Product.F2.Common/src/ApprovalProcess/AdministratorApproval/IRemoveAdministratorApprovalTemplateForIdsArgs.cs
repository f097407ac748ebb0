/*
 * Input for removing administrator approval templates by id, with a list of confirmed ids and a
 * settable flag for starting approval with inactive items confirmed.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    public interface IRemoveAdministratorApprovalTemplateForIdsArgs
    {
        List<int> Ids { get; }
        List<int> ConfirmedIds{ get; }

        bool StartApprovalWithInactiveConfirmed { get; set; }
    }
}
