/*
 * Describes the running slave to the shared multiprocessing interfaces through one static
 * instance: the id set at startup, the current process, its bitness, a pool view, and an Error
 * that is always null.
 */
using System;
using PrivaVia.Pdf.Common.Multiprocessing;
using PrivaVia.Windows.ProcessUtility;

namespace PrivaVia.Pdf.Slave
{
    class SelfInfo : ISlaveInfo
    {
        public static SelfInfo Instance { get; private set; }

        static SelfInfo()
        {
            Instance = new SelfInfo();
        }

        public Exception Error
        {
            get { return null; }
        }

        public bool Is64Bit
        {
            get { return Environment.Is64BitProcess; }
        }

        public Guid SlaveId { get; set; }

        public ProcessEx SlaveProcess
        {
            get { return ProcessEx.GetCurrentProcess(); }
        }

        public ISlaveProcessPool Pool { get; } = new SlavePoolInfo();
    }
}
