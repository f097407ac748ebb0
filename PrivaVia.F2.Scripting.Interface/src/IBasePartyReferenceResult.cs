/*
 * Read-only party reference: a ReferenceKind, optional party and organization numbers, several
 * name and identifier strings, and an untyped EsdhParty object.
 */
namespace PrivaVia.F2.Scripting.Interface
{
    public interface IBasePartyReferenceResult
    {
        ReferenceKind Kind { get; }
        int? PartyNo { get; }
        int? OrganizationNo { get; }
        string UserName { get; }
        string OrganizationName { get; }
        string DistributionListName { get; }
        string CPR { get; }
        string CVRP { get; }
        string SecurityGroupName { get; }

        object EsdhParty { get; }
    }
}
