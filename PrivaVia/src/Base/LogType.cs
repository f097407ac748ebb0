using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace PrivaVia.Base
{
   /// <summary>
   /// The different log entry types to be used when creating a log entry in the
   /// Windows event log.
   /// </summary>
   [Serializable]
   [ComVisible(false)]
   public enum LogType
   {
      /// <summary>
      /// Indicates a successful event.
      /// </summary>
      Success = 0x0000,

      /// <summary>
      /// Indicates an error event.
      /// </summary>
      Error = 0x0001,

      /// <summary>
      /// Indicates a warning event.
      /// </summary>
      Warning = 0x0002,

      /// <summary>
      /// Indicates an information event.
      /// </summary>
      Information = 0x0004,

      /// <summary>
      /// Indicates a successful audit event.
      /// </summary>
      AuditSuccess = 0x0008,

      /// <summary>
      /// Indicates an unsuccessful audit event.
      /// </summary>
      AuditFailure = 0x0010
   }
}
