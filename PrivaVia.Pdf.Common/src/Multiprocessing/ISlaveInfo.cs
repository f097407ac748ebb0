/*
 * Describes one worker process: its id, owning pool, process, bitness and any error. Also lists
 * the lifecycle states a worker can be in.
 */
using System;
using PrivaVia.Windows.ProcessUtility;

namespace PrivaVia.Pdf.Common.Multiprocessing
{
	public interface ISlaveInfo
	{
		Guid SlaveId { get; }

		ISlaveProcessPool Pool { get; }

		ProcessEx SlaveProcess { get; }

		bool Is64Bit { get; }

		Exception Error { get; }
	}

    public enum SlaveState
    {
        Uninitialized,
        Initializing,
        Running,
        ShutdownRequested,
        Killed
    }
}
