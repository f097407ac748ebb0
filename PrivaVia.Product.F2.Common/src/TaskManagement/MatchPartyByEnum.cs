/*
 * Field used to match a party: none, CPR, phone, CVR or CVRP.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum MatchPartyByEnum
    {
        None,
        CPR,
        Phone,
        CVR,
        CVRP
    }
}
