/*
 * Builds AccessParty values from node access rows and ESDH parties.
 */
using PrivaVia.Product.F2.Common;
using CPort.Domain.Report;

namespace PrivaVia.Cabinet.Server.Server.CPort.ConfigurationAccess.Mappers
{
    internal static class AccessPartyMapper
    {
        public static AccessParty ToAccessParty(NodeAccess node)
        {
            // Group name and id take precedence over employee name and staff id. If both GroupId
            // and StaffId are null, .Value throws.
            return new AccessParty
            {
                Name = node.GroupName ?? node.EmployeeName,
                DocId = node.GroupId ?? (node.StaffId!.Value)
            };
        }

        public static AccessParty ToAccessParty(EsdhParty esdhParty)
        {
            return new AccessParty
            {
                Name = esdhParty.Name,
                DocId = esdhParty.DocId.Value
            };
        }
    }
}
