using System.Runtime.InteropServices;
using System.Security.AccessControl;

namespace PrivaVia.Windows.ProcessUtility
{
    /// <summary>
    /// The security descriptor of a Windows desktop, read from and written back to its handle.
    /// </summary>
    public class DesktopSecurity : ObjectSecurity<DesktopRights>
    {
        public DesktopSecurity(SafeHandle desktop, AccessControlSections sections)
            : base(false, ResourceType.WindowObject, desktop, sections)
        {
        }

        public new void Persist(SafeHandle desktop)
        {
            base.Persist(desktop);
        }
    }
}
