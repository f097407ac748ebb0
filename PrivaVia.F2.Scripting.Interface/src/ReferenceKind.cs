/*
 * Kinds of party reference, numbered explicitly from 0 through 8 without gaps.
 */
namespace PrivaVia.F2.Scripting.Interface
{
    public enum ReferenceKind
    {
        Me = 0,
        MyUnit = 1,
        PartyNumber = 2,
        User = 3,
        Organization = 4,
        DistributionList = 5,
        CPR = 6,
        SecurityGroup = 7,
        Party = 8
    }
}
