/*
 * Contract for a named pool of worker processes, with settable bitness, desktop isolation and
 * process count. It exposes running workers and queue length, asynchronous start and stop, and
 * per-task running time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrivaVia.Pdf.Common.Multiprocessing
{
	public interface ISlaveProcessPool
    {
		bool Is64Bit { get; set; }

        bool DesktopIsolation { get; set; }

		int ProcessCount { get; set; }

		string Name { get; }

		bool IsRunning { get; }

		IDictionary<Guid, ISlaveInfo> RunningSlaves { get; }

        int QueueLength { get; }

		Task<bool> StartPool();

		Task StopPool();

		TimeSpan GetTaskRunningTime(Guid taskId);

    }
}
