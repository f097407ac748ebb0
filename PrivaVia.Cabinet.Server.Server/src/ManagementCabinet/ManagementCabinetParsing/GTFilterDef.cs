/*
 * Appends a greater-than test on ViewColumn for each given value, with the tests joined by OR
 * inside one group.
 */
using static PrivaVia.Product.F2.Common.XmlDataSerializer;

namespace PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing
{
    public class GTFilterDef : FilterDef
    {
        public override void ToSQL(WhereValues values, ManagementCabinetService.WhereClauseWithParameters where)
        {
            if (values != null)
            {
                // Undefined is ignored here. If each AddParameter raises Count by one, values [5,
                // 9] at Count 0 give "Col > @param1 or Col > @param2", so rows above the smaller
                // value match.
                if (values.Values != null && values.Values.Count > 0)
                {
                    where.Where += " and (1=0 ";
                    foreach (var value in values.Values)
                    {
                        where.Where += " or " + ViewColumn + " > @param" + (where.Count + 1);
                        where.AddParameter(value);
                    }
                    where.Where += ") ";
                }
            }
        }
    }
}
