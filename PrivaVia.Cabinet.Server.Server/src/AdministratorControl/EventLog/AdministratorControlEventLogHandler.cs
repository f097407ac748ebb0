/*
 * Declares the enums for logging administrator-control events: the kind of entity an event
 * concerns, whether it was added or removed, and what happened to an approval process.
 */
using System.Data.SqlClient;
using PrivaVia.F2;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.Artifacts;
using PrivaVia.Product.F2.Common.Interfaces;
using PrivaVia.Database;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog
{
    internal enum AdministratorControlEntityType : byte
    {
        Unit = 0,
        Role = 1,
        Privilege = 2,
        ControlArea = 3
    }

    internal enum AdministratorControlEventType : byte
    {
        Added = 0,
        Removed = 1
    }

    /// <summary>
    /// Unlike the two byte-backed internal enums above, this one is public and backed by short.
    /// </summary>
    public enum ApprovalProcessAction : short
    {
        Started = 0,
        Cancelled = 1,
        Resumed = 2,
        Deleted = 3
    }
}
