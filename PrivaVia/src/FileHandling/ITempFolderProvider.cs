/*
 * Supplies the path of a temporary folder as a string.
 */
namespace PrivaVia.FileHandling
{
   public interface ITempFolderProvider
   {
      #region Members

      string TempFolder { get; }

      #endregion
   }
}
