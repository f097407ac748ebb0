/*
 * Service whose only operation, GetAll, returns security groups packed in one SecurityGroupsDTO.
 */
using PrivaVia.Product.F2.Common.SecurityGroupsAdministration.DTOs;

namespace PrivaVia.Product.F2.Common.SecurityGroupsAdministration.Interfaces
{
    public interface ISecurityGroupsAdministrationService 
    {
        SecurityGroupsDTO GetAll();
    }
}
