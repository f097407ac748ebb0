/*
 * Retry choices for page web actions; an unset value defaults to AlwaysRetry.
 */
namespace PrivaVia.F2.SelfService.Common
{
    public enum PageWebActionRetryLogicEnum
    {
        AlwaysRetry,
        RetryOnError,
        ShowButtonOnError,
        DoNothing
    }
}
