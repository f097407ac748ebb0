/*
 * Reports whether the service runs in-process.
 */
namespace PrivaVia.Performance
{
   public interface IInprocService
   {
      bool IsInproc { get; }
   }
}
