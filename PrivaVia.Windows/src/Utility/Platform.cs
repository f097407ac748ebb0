/*
 * Reports the machine's real processor architecture through kernel32's GetNativeSystemInfo, so a
 * 32-bit process on a 64-bit Windows still sees X64, and provides a helper that forces a full
 * garbage collection that includes finalizer work.
 */
using System;

namespace PrivaVia.Windows.Utility
{
    public class Platform
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        public enum PlatformType
        {
            X86,
            X64,
            Unknown,
        }
        internal const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
        internal const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
        internal const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
        internal const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 0xffff;

        /// <summary>
        ///  This uses the NATIVE system info, which ignores the CPU architecture as seen by the process, to give the actual machine architecture.
        /// </summary>
        /// <returns></returns>
        public static PlatformType GetPlatform()
        {
            var info = new SYSTEM_INFO();
            // The struct is passed by ref and filled in by the native call, so its field order
            // must match the native layout.
            GetNativeSystemInfo(ref info);

            switch (info.wProcessorArchitecture)
            {
                case PROCESSOR_ARCHITECTURE_AMD64:
                    return PlatformType.X64;
                case PROCESSOR_ARCHITECTURE_INTEL:
                    return PlatformType.X86;
                // IA64 and 0xffff have constants but no case here, so they return Unknown, as does
                // any other code.
                default:
                    return PlatformType.Unknown;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.GC.WaitForPendingFinalizers", Justification = "Done for a reason.")]
        public static void DoGarbageCollect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The second pass reclaims objects whose finalizers ran during the first wait, because
            // those objects only become collectable after finalization.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }


        /// <summary>
        /// Structs default to sequential layout, which mirrors the native SYSTEM_INFO; the IntPtr
        /// and UIntPtr fields make its size follow the process bitness.
        /// </summary>
        internal struct SYSTEM_INFO
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }
    }
}
