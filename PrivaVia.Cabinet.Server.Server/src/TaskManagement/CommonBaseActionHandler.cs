/*
 * Passes null to the BaseActionHandler constructor and adds nothing else.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class CommonBaseActionHandler : BaseActionHandler
    {
        public CommonBaseActionHandler() : base(null)
        {

        }
    }
}
