/*
 * Builds SQL WHERE text for impersonation queries, together with a dictionary of its named
 * parameters. The private core adds an equality condition for each supplied staff id, on-behalf-of
 * id and scope. One public overload adds interval conditions based on the database clock
 * (GETDATE). The other matches ActiveFrom and ActiveTo exactly. All conditions are joined with
 * AND.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.Impersonation;

namespace PrivaVia.Cabinet.Server.Server.Impersonation
{
    internal static class ImpersonationUtility
    {
        public static string BuildWhere(out Dictionary<string, object> parameters, ActiveIntervals activeBit, int? staffId = null, int? onBehalfOfStaffId = null, ImpersonationScope? onlyThisScope = null)
        {
            var where = BuildWhere(out parameters, staffId, onBehalfOfStaffId, onlyThisScope);
            // Expired means ActiveTo is set and already past. A value holding every bit of
            // ActiveAndFutrure gets the not-ended condition, and only Active also requires the
            // start to have passed.
            if (activeBit == ActiveIntervals.Expired)
                where.Add("ActiveTo IS NOT NULL AND ActiveTo < GETDATE()");
            else if (activeBit.HasFlag(ActiveIntervals.ActiveAndFutrure))
            {
                where.Add("(ActiveTo IS NULL OR ActiveTo > GETDATE())");
                if (activeBit == ActiveIntervals.Active)
                    where.Add("(ActiveFrom IS NULL OR ActiveFrom < GETDATE())");
            }
            return String.Join(" AND ", where);
        }

        internal static string BuildWhere(out Dictionary<string, object> parameters, int staffId, int onBehalfOfStaffId, ImpersonationScope onlyThisScope, DateTime? activeFrom, DateTime? activeTo)
        {
            var where = BuildWhere(out parameters, staffId, onBehalfOfStaffId, onlyThisScope);

            // Each date is either matched exactly or required to be NULL, so a null argument never
            // acts as a wildcard here.
            if (activeFrom != null)
            {
                where.Add("ActiveFrom = @ActiveFrom");
                parameters.Add("@ActiveFrom", activeFrom);
            }
            else
                where.Add("ActiveFrom IS NULL");

            if (activeTo != null)
            {
                where.Add("ActiveTo = @ActiveTo");
                parameters.Add("@ActiveTo", activeTo);
            }
            else
                where.Add("ActiveTo IS NULL");

            return String.Join(" AND ", where);
        }

        private static List<string> BuildWhere(out Dictionary<string, object> parameters, int? staffId, int? onBehalfOfStaffId, ImpersonationScope? onlyThisScope)
        {
            // A new dictionary is created on every call, and the @StaffId, @OnBehalfOfStaffId and
            // @Scope names match the placeholders in the text.
            parameters = new Dictionary<string, object>();
            var where = new List<string>();
            if (staffId.HasValue)
            {
                where.Add("StaffId = @StaffId");
                parameters.Add("@StaffId", staffId);
            }

            if (onBehalfOfStaffId.HasValue)
            {
                where.Add("OnBehalfOfStaffId = @OnBehalfOfStaffId");
                parameters.Add("@OnBehalfOfStaffId", onBehalfOfStaffId);
            }

            if (onlyThisScope.HasValue)
            {
                where.Add("Scope = @Scope");
                parameters.Add("@Scope", onlyThisScope);
            }
            return where;
        }
    }
}
