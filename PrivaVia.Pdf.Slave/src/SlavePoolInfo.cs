/*
 * Read-only view of the controlling process pool as seen from inside a slave, backed by the
 * configuration the controller sends in a SetProcessPoolConfigurationCommand. The getters read
 * that configuration or the current process. Every setter, queue query, and start or stop call
 * throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Pdf.Common.Configuration;
using PrivaVia.Pdf.Common.Multiprocessing;
using System.Threading.Tasks;
using PrivaVia.Utility;

namespace PrivaVia.Pdf.Slave
{
    class SlavePoolInfo : ISlaveProcessPool
    {
        /// <summary>
        /// Null until the controller's configuration command arrives; until then, getters that read
        /// it throw.
        /// </summary>
        internal PdfSlavePoolElement Config { get; set; }

        private void RaiseReadOnly()
        {
            throw new NotSupportedException("The configuration of the controlling process pool can not be changed from within a slave process.");
        }

        private void RaiseQueueInfoNotSupported()
        {
            throw new NotSupportedException("Getting information about queue state of controlling proccess pool is not supported.");
        }

        private void RaiseNoControl()
        {
            throw new NotSupportedException("The controlling process pool cannot be controlled from within a slave.");
        }

        public bool DesktopIsolation
        {
            get
            {
                return Config.DesktopIsolation;
            }
            set
            {
                RaiseReadOnly();
            }
        }

        /// <summary>
        /// Reports this process's bitness, not a configured value.
        /// </summary>
        public bool Is64Bit
        {
            get
            {
                return Environment.Is64BitProcess;
            }
            set
            {
                RaiseReadOnly();
            }
        }

        /// <summary>
        /// Always reports true from inside the slave.
        /// </summary>
        public bool IsRunning
        {
            get { return true; }
        }

        public string Name
        {
            get { return Config.Name; }
        }

        /// <summary>
        /// Reports the configured maximum number of processes, not how many are running.
        /// </summary>
        public int ProcessCount
        {
            get
            {
                return Config.MaxProcesses;
            }
            set
            {
                RaiseReadOnly();
            }
        }

        /// <summary>
        /// The return after the throw is never reached.
        /// </summary>
        public int QueueLength
        {
            get
            {
                RaiseQueueInfoNotSupported();
                return 0;
            }
        }

        public IDictionary<Guid, ISlaveInfo> RunningSlaves
        {
            get
            {
                RaiseQueueInfoNotSupported();
                return null;
            }
        }

        public Task<bool> StartPool()
        {
            RaiseNoControl();
            return null;
        }

        public Task StopPool()
        {
            RaiseNoControl();
            return null;
        }

        /// <summary>
        /// Only the task this slave is running has a time: its stopwatch's elapsed time, which
        /// stops once the result is reported. Any other id gives zero. CurrentTask must be set,
        /// since its TaskId is read directly.
        /// </summary>
        public TimeSpan GetTaskRunningTime(Guid taskId) {
            if (taskId == SlaveConversionContext.Current.CurrentTask.TaskId)
                return SlaveConversionContext.Current.CurrentTaskStopwatch.Elapsed;
            else return TimeSpan.Zero;
        }
    }
}
