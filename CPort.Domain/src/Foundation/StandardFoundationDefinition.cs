/*
 * Marks a foundation definition as standard: its type hook always returns FoundationType.Standard.
 */
using CPort.Domain.Enums;

namespace CPort.Domain.Foundation
{
    public class StandardFoundationDefinition : FoundationDefinition
    {
        #region Overrides of FoundationDefinition

        public override FoundationType GetFoundationType()
        {
            return FoundationType.Standard;
        }

        #endregion
    }
}
