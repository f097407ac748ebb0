/*
 * Read-only description of a client command: its GUID, method and name, the acting and the
 * logged-on user's login and staff id, the channel used, the host address, roles, job role and
 * window type.
 */
using System;

namespace PrivaVia.API
{
   public interface IAPMClientCommand
   {
      String CommandGUID { get; }

      String Method { get; }

      String CommandName { get; }

      String Login { get; }

      String StaffId { get; }

      String LogOnUserLogin { get; }

      String LogOnUserStaffId { get; }

      String ExecutedVia { get; }

      String ClientHostAddress { get; }

      String UserRoles { get; }

      String JobRole { get; }

      String WindowType { get; }
   }
}
