/*
 * Creates or opens a mutex in the Global namespace, so it is visible across sessions, and then
 * grants the world SID full control over it, so processes under other accounts can open it.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace PrivaVia.Windows.Utility
{
    public static class MutexHelper
    {
        public static Mutex GetMutextInstanceForEveryone(string name)
        {

            // http://stackoverflow.com/questions/3345480/how-to-set-the-access-control-for-a-mutex

            var mutexName = string.Format(@"Global\{0}", name);
            // Passing false means the mutex is not acquired here, so callers must still wait on it
            // before use.
            var commitMutex = new Mutex(false, mutexName);

            var mutexSecurity = new MutexSecurity();
            var mutexrule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            mutexSecurity.AddAccessRule(mutexrule);
            commitMutex.SetAccessControl(mutexSecurity);
            return commitMutex;
        }

    }

}
