/*
 * Time periods from Month down to Hour, numbered 0 to 3, followed by AnyTime at 4.
 */
namespace PrivaVia.Cabinet.Server.Server.Performance
{
    public enum PeriodOfTime
    {
        Month,
        Week,
        Day,
        Hour,
        AnyTime 
    }
}
