using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Handlers
{
    internal sealed class CPortParentNodeHandler
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        /// <summary>
        /// The cached id lives for the whole process and is shared across all callers. It is set
        /// without locking, so concurrent first calls may each run the query.
        /// </summary>
        private static long? cPortParentNodeId { get; set; }

        public static long GetNodeId()
        {
            if (cPortParentNodeId.HasValue)
                return cPortParentNodeId.Value;

            var selectSQL = GetSelectSQl();
            var database = new DBHandler();

            // The query takes the CPortReports child of the lowest-id root node of type 15.
            cPortParentNodeId = database.ExecuteScalarWithTypeCheck<long>(selectSQL, new object[] { (int)NodeTypes.CPortTopNode });

            // No such node gives null, and the exception below.
            if (cPortParentNodeId.HasValue)
                return cPortParentNodeId.Value;
            else
                throw new MissingResourceException(_("Unable to find Node for CPortReports"));
        }

        private static string GetSelectSQl()
        {
            // We refer to a NodeId set in design (not configurable)

            // Take Topmost node of nodetype 15
            // And get child of nodetype CPortReports

            return @"SELECT id 
               FROM Node 
               WHERE parentid = 
                  (
                    SELECT TOP 1 id 
                    FROM Node 
                    WHERE nodetype = 15 
                    AND parentid is null 
                    ORDER by id
                  ) 
               AND nodetype = @param1";
        }
    }
}
