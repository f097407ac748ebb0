/*
 * Names a setup group by key, with whether it is active.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class SaveGroupArgs
    {
        public string Key { get; set; }
        public bool Active { get; set; }
    }
}
