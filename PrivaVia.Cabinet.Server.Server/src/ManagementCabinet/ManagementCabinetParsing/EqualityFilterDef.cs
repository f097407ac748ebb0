/*
 * Builds one OR group of tests on a view column and appends it to a shared where clause that uses
 * numbered parameters. ToSQL writes the group and the null tests, and each subclass writes the
 * test for a single value through specificSql.
 */
using static PrivaVia.Product.F2.Common.XmlDataSerializer;
using System;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing
{
    public class EQFilterDef : EqualityFilterDef
    {
        /// <summary>
        /// The parameter name uses Count + 1 read before AddParameter is called, so these two calls
        /// must stay in this order.
        /// </summary>
        protected override void specificSql(string value, ManagementCabinetService.WhereClauseWithParameters where)
        {
            where.Where += " or " + ViewColumn + " = @param" + (where.Count + 1);
            where.AddParameter(value);
        }
    }

    public abstract class EqualityFilterDef : FilterDef
    {
        [XmlAttribute("TreatEmptyStringAsNull")]
        public Boolean TreatEmptyStringAsNull { get; set; }

        public override void ToSQL(WhereValues values, ManagementCabinetService.WhereClauseWithParameters where)
        {
            // For EQ with Undefined set, TreatEmptyStringAsNull set and values ["A"] at Count 0,
            // this appends " and (1=0  or Col is null or Col = '' or Col = @param1) ". The 1=0
            // seed lets every test begin with " or ".
            if (values != null && (values.Undefined || (values.Values != null && values.Values.Count > 0)))
            {
                where.Where += " and (1=0 ";
                if (values.Undefined)
                {
                  
                    where.Where += " or " + ViewColumn + " is null";
                    if (TreatEmptyStringAsNull)
                        where.Where += " or " + ViewColumn + " = ''";
                }

                if (values.Values != null && values.Values.Count > 0)
                {
                    foreach (var value in values.Values)
                    {
                        specificSql(value, where);
                    }
                }

                where.Where += ") ";
            }
        }

        protected abstract void specificSql(string value, ManagementCabinetService.WhereClauseWithParameters where);
    }
}
