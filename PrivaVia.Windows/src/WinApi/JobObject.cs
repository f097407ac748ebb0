/*
 * Holds a job object handle that is set once at construction and cannot be replaced from outside.
 */
namespace PrivaVia.Windows.WinApi
{
    public class JobObject
    {
        public SafeJobObjectHandle Handle { get; private set; }

        public JobObject(SafeJobObjectHandle handle)
        {
            Handle = handle;
        }
    }
}
