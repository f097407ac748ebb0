/*
 * Carries whether the user confirmed; the setter is excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia
{
    public interface IUserConfirmationArgs
    {
        #region Members

        Boolean Confirmed { get; [ExcludeFromCodeCoverage] set; }

        #endregion
    }
}
