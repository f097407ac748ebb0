/*
 * Describes an error result by its message and an error flag.
 */
using System;

namespace PrivaVia.Functional
{
   public interface IError
   {
      #region Members

      string Message { get; }

      Boolean IsAnError { get; }

      #endregion
   }
}
