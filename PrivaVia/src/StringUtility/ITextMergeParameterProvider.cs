/*
 * Gives access to merge parameters by index: test or read a parameter's type, and fetch its value
 * as a requested type.
 */
using System;

namespace PrivaVia.StringUtility
{
   public interface ITextMergeParameterProvider
   {
      #region Methods

      bool IsType(int index, Type t);

      Type GetParameterType(int index);

      object GetParameter(int index, Type t);

      T GetParameter<T>(int index);
      #endregion
   }
}
