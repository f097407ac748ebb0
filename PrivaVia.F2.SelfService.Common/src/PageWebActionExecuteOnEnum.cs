/*
 * When a page web action runs: on page load, on submit, or None.
 */
namespace PrivaVia.F2.SelfService.Common
{
    public enum PageWebActionExecuteOnEnum
    {
        PageLoad,
        Submit,
        None
    }
}
