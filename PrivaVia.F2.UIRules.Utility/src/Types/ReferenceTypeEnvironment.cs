/*
 * Implements IReferenceTypeEnvironment by exposing the identifier resolver given at construction,
 * which is not null-checked.
 */
namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class ReferenceTypeEnvironment : IReferenceTypeEnvironment
    {
        public IIdentifierResolver Identifiers { get; protected set; }

        public ReferenceTypeEnvironment(IIdentifierResolver identifiers)
        {
            Identifiers = identifiers;
        }
    }
}
