/*
 * Autocompleter model with a read-only search text and a CleanInstance call.
 */
using System.ComponentModel;
using PrivaVia.Modelling;

namespace PrivaVia.Modelling
{
   public interface IAutocompleterModel
   {
      void CleanInstance();

      #region Members

      /// <summary>
      /// The attributes place SearchText in the 3. Data category and mark it as not localizable.
      /// </summary>
      [Category("3. Data")]
      [DisplayNameResource("Search text")]
      [StringActualValue]
      [Localizable(false)]
      string SearchText { get; }
      #endregion
   }
}
