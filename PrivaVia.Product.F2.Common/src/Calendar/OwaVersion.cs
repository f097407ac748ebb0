/*
 * Selects the Outlook web or Outlook variant used for calendar access.
 */
namespace PrivaVia.Product.F2.Common.Calendar
{
    public enum OwaVersion
    {
        Owa2007,
        Owa2010,
        Outlook
    }
}
