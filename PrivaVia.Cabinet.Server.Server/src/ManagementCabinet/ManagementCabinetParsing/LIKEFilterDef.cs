/*
 * Matches rows whose ViewColumn contains the value: "abc" becomes the parameter "%abc%" in a like
 * test, and Undefined adds the base class's null tests.
 */
using static PrivaVia.Product.F2.Common.XmlDataSerializer;

namespace PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing
{
    public class LIKEFilterDef : EqualityFilterDef
    {
        protected override void specificSql(string value, ManagementCabinetService.WhereClauseWithParameters where)
        {
            where.Where += " or " + ViewColumn + " like @param" + (where.Count+1);
            where.AddParameter("%" + value + "%");
        }
    }
}
