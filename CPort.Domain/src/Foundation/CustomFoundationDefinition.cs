/*
 * Marks a foundation definition as custom: its type hook always returns FoundationType.Custom.
 */
using CPort.Domain.Enums;

namespace CPort.Domain.Foundation
{
    public class CustomFoundationDefinition : FoundationDefinition
    {
        #region Overrides of FoundationDefinition

        public override FoundationType GetFoundationType()
        {
            return FoundationType.Custom;
        }

        #endregion
    }
}
