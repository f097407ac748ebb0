/*
 * Returns a new list of three access-type descriptions, in the order Involved, Unit, All; only the
 * Unit entry receives the responsible unit's title, which the party overload works out before
 * calling the string overload.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public static class AccessTypeDescriptions
    {
        public static List<AccessTypeDescription> GetAccessTypeDescriptions( string currentResponsibleUnitTitle = null )
        {
            return new List<AccessTypeDescription>()
            {
                new AccessTypeDescription(F2Dossier.AccessTypes.Involved),
                new AccessTypeDescription(F2Dossier.AccessTypes.Unit, currentResponsibleUnitTitle),
                new AccessTypeDescription(F2Dossier.AccessTypes.All),
            };
        }

        public static List<AccessTypeDescription> GetAccessTypeDescriptions(EsdhParty currentResponsible)
        {
            // A null party gives a null title; an organization uses its own name, and a person
            // uses the title of the organization it is a member of.
            string currentResponsibleUnitTitle = currentResponsible == null ? null : currentResponsible.IsOrganization ? currentResponsible.Name : currentResponsible.MembershipOrganizationTitle;
            return GetAccessTypeDescriptions(currentResponsibleUnitTitle);
        }
    }
}
