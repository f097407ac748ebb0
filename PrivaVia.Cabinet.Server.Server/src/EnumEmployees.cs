/*
 * Loads every Employees row through DynamicEnumHandler.Get, sorted by name, and turns each row
 * dictionary into a UserInfoBasic in that order. The keys read below must match the key column and
 * field names passed to Get.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    public class EnumEmployees
    {
        private static string DBRelationName = "Employees";
        private static string[] DBFieldNames = new[] { "Name", "Login" };
        

        public static UserInfoBasic[] GetEnumEmployees()
        {
            var list = DynamicEnumHandler.Get(DBRelationName, DBFieldNames, "StaffId", "name");

            var result = new UserInfoBasic[list.Count];

            var i = 0;
            foreach (var l in list)
            {
                var u = new UserInfoBasic();
                // StaffId must be a non-null int; a NULL Name or Login becomes an empty string
                // because DBNull.ToString() returns "".
                u.StaffId = (int) l["StaffId"];
                u.Username = l["Name"].ToString();
                u.Login = l["Login"].ToString();
                result[i++] = u;
            }

            return result;

        }

    }
}
