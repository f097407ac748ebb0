namespace PrivaVia.F2.Scripting.Interface
{
    /// <summary>
    /// A reference to a party that access can be restricted to (a user, unit, organization or
    /// security group).
    /// </summary>
    public interface IPartyGroupReferenceResult : IBasePartyReferenceResult
    {
    }
}
