/*
 * Reads the last-update timestamps of the Employees and EnumTypeItems tables from
 * DynamicEnumUpdateInfo in one query and returns them as UpdateDates, using DateTime.MinValue for
 * any missing timestamp.
 */
using System;
using log4net;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    public class UpdateInfoHandler
    {
        
        private static readonly ILog logger = LogManager.GetLogger(typeof (UpdateInfoHandler));

        private static System.String connectionString = Encryption.AppSettings("connectionstring");

        public static UpdateDates GetModificationDates()
        {
            // Two scalar subqueries in a SELECT without FROM always return exactly one row, so
            // Rows[0] exists even when no tablename matches; a missing entry yields NULL. More
            // than one matching row for a tablename makes SQL Server reject the subquery.
            const string query = @"SELECT 
        (select updatedDate from DynamicEnumUpdateInfo c where tablename='Employees') EmployeesModified,
        (select updatedDate from DynamicEnumUpdateInfo c where tablename='EnumTypeItems') EnumTypeItemsModified";

            var db = new DBHandler();
            var ds = db.SqlQuery(query);
            var r = ds.Tables[0].Rows[0];
            return new UpdateDates()
                       {
                           EmployeesModified = r["EmployeesModified"] ==DBNull.Value ? DateTime.MinValue : (DateTime)r["EmployeesModified"],
                           EnumTypeItemsModified = r["EnumTypeItemsModified"] == DBNull.Value ? DateTime.MinValue : (DateTime)r["EnumTypeItemsModified"]
                       };
        }

    }
}
