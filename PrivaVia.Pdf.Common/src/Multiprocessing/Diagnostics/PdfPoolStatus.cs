/*
 * Data-contract classes that hold a diagnostic snapshot of a process pool. PdfPoolStatus holds
 * pool-wide state, and SlaveProcessStatus holds per-slave state. Each ProcessInfo record carries a
 * MemoryStatus with the process's memory figures. These classes hold values only and do no work.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace PrivaVia.Pdf.Common.Multiprocessing.Diagnostics {
    [DataContract]
    public class ProcessInfo {

        [DataMember]
        public int Pid { get; set; }

        [DataMember]
        public long StartTime { get; set; }

        [DataMember]
        public string ProcessName { get; set; }

        [DataMember]
        public string CommandLine { get; set; }

        [DataMember]
        public MemoryStatus MemoryStatus { get; set; }

    }

    [DataContract]
    public class MemoryStatus {

        [DataMember]
        public long VirtualMemorySize { get; set; }

        [DataMember]
        public long WorkingSet { get; set; }

        [DataMember]
        public long PagedMemorySize { get; set; }

        [DataMember]
        public long PagedSystemMemorySize { get; set; }

        [DataMember]
        public long NonpagedSystemMemorySize { get; set; }

        [DataMember]
        public long PeakWorkingSet { get; set; }

        [DataMember]
        public long PeakPagedMemorySize { get; set; }

        [DataMember]
        public long PeakVirtualMemorySize { get; set; }
    }

    [DataContract]
    public class PdfPoolStatus {

        [DataMember]
        public bool IsRunning { get; set; }

        [DataMember]
        public bool DestopIsolation { get; set; }

        [DataMember]
        public bool Is64Bit { get; set; }

        /// <summary>
        /// Although this property is not public, it is marked DataMember, so DataContractSerializer
        /// still includes it.
        /// </summary>
        [DataMember]
        ProcessPriorityClass ProcessPriority { get; set; }

        [DataMember]
        public int ProcessCount { get; set; }

        [DataMember]
        public int QueueLength { get; set; }
    }

    [DataContract]
    public class SlaveProcessStatus {

        [DataMember]
        public string Pool { get; set; }

        [DataMember]
        public ProcessInfo ProcessInfo { get; set; }

        [DataMember]
        public ProcessInfo[] AssociatedProcesses { get; set; }

        [DataMember]
        public string Desktop { get; set; }

        [DataMember]
        public string[] FilesForDeletion { get; set; }

        /// <summary>
        /// The nested task is serialized through its own data contract, so its Application is not
        /// included.
        /// </summary>
        [DataMember]
        public PdfConversionTask CurrentTask { get; set; }

        /// <summary>
        /// Only code in this assembly can set the count; other callers can only read it.
        /// </summary>
        [DataMember]
        public int JobsProcessedCount { get; internal set; }

        [DataMember]
        public TimeSpan? CurrentTaskRunningTime { get; set; }

        [DataMember]
        public long? LastUpdatedTime { get; set; }

    }
}
