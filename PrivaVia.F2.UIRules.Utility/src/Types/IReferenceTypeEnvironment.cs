/*
 * Supplies the identifier resolver that reference type member lookups receive.
 */
namespace PrivaVia.F2.UIRules.Utility.Types
{
    public interface IReferenceTypeEnvironment
    {
        IIdentifierResolver Identifiers { get; }
    }
}
