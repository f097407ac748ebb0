/*
 * Declares an empty RequestThread class with only a parameterless constructor.
 */
namespace PrivaVia.Winforms.Util
{
    public class RequestThread
    {
        public RequestThread()
        {
        }
    }
}
