/*
 * Exposes peak paged, virtual and working-set memory as long values, plus whether memory can be
 * measured.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Performance
{
   public interface IMemoryMeasuredService
   {
      bool CanMeasureMemory { get; }
      long PeakPagedMemorySize { get; }
      long PeakVirtualMemorySize { get; }
      long PeakWorkingSet { get; }
   }
}
