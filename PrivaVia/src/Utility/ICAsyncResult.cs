/*
 * An IAsyncResult that can also be cancelled through Cancel.
 */
using System;

namespace PrivaVia.Utility
{
   public interface ICAsyncResult: IAsyncResult
   {
      void Cancel();
   }
}
