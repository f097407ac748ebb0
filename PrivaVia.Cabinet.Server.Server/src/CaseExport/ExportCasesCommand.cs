/*
 * Bus message asking for an export of the listed case nodes. It carries the staff and organization
 * ids of the requesting user. ToString builds the text used to describe the message.
 */
namespace PrivaVia.Cabinet.Server.Server.CaseExport
{
    using System.Collections.Generic;
    using System.Linq;

    public class ExportCasesCommand
    {
        public List<long> CaseNodeIds { get; set; }

        public int ExportUserStaffId { get; set; }

        public int ExportUserOrganizationId { get; set; }

        public override string ToString()
        {
            // More than ten ids are cut to the first ten plus "...": twelve ids print ten. The
            // organization id is left out of this text.
            var caseNodeIds = CaseNodeIds.Count > 10 ? string.Join(", ", CaseNodeIds.Take(10)) + "..." : string.Join(", ", CaseNodeIds);

            return $"ExportCasesCommand, StaffId={ExportUserStaffId}, CaseNodeIds={caseNodeIds}";
        }
    }
}
