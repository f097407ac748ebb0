namespace PrivaVia.Windows.ProcessUtility
{
    /// <summary>
    /// Stand-in: attaching the Visual Studio debugger that debugs this process to a child process
    /// goes through Visual Studio's automation objects, which are not here. No Visual Studio is
    /// found, so the pool neither waits for nor attaches one.
    /// </summary>
    public static class VisualStudioAttacher
    {
        /// <summary>
        /// The process id of the Visual Studio debugging the given process, or -1.
        /// </summary>
        public static int GetAttachedVSPid(int debuggeePid) => -1;

        public static void AttachVSDebuggerToOtherProcess(int debuggeePid, int targetPid)
        {
        }
    }
}
