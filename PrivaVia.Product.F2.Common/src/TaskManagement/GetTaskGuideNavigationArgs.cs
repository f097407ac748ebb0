/*
 * Request arguments naming the dossier whose task guide navigation is wanted.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetTaskGuideNavigationArgs
    {
        public long DossierId { get; set; }
    }
}
