/*
 * Output value kinds; an unset field defaults to Int, the first member.
 */
namespace PrivaVia.F2.SelfService.Common.DataTypes
{
    public enum MyCasesOutputTypes
    {
        Int,
        Bool,
        String,
        Date,
        Double,
        Decimal
    }
}
