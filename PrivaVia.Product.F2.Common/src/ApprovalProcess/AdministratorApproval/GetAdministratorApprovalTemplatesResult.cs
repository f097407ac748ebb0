/*
 * Returns the administrator approval templates found by a query as a list, which the public
 * constructor requires to be non-null though it may be empty; the obsolete parameterless
 * constructor leaves it null for serializers.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval.Interfaces;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    public class GetAdministratorApprovalTemplatesResult
    {
        public List<AdministratorApprovalTemplateDTO> AdministratorApprovalTemplates { get; set; }

        [Obsolete("For serialization only!")]
        public GetAdministratorApprovalTemplatesResult() { }

        public GetAdministratorApprovalTemplatesResult(List<AdministratorApprovalTemplateDTO> administratorApprovalTemplates) =>
            AdministratorApprovalTemplates = administratorApprovalTemplates ?? throw new ArgumentNullException(nameof(administratorApprovalTemplates));
    }
}
