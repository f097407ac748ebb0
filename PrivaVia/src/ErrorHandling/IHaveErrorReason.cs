/*
 * Marks an object that carries a settable ErrorReason.
 */
namespace PrivaVia.ErrorHandling
{
   public interface IHaveErrorReason
   {
      #region Members

      ErrorReason Reason { get; set; }

      #endregion
   }
}
