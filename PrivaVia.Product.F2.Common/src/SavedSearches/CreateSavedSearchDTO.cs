/*
 * Holds a saved search's id together with the grid settings for its main grid and for its case
 * dossier grid.
 */
using PrivaVia.Product.F2.Common.GridSettings;

namespace PrivaVia.Product.F2.Common.SavedSearches
{
    public class CreateSavedSearchDTO
    {
        public long SavedSearchId { get; set; }
        public GridSettingsDTO MainGridSettings { get; set; }
        public GridSettingsDTO CaseDossierGridSettings { get; set; }

        /// <summary>
        /// Marked obsolete so that code uses the full constructor; serializers still need a
        /// parameterless one.
        /// </summary>
        [System.Obsolete("For serialization only!")]
        public CreateSavedSearchDTO()
        {
        }
        
        /// <summary>
        /// Stores the arguments as given, so null grid settings are kept as null.
        /// </summary>
        public CreateSavedSearchDTO(
            long savedSearchId, 
            GridSettingsDTO mainGridSettings,
            GridSettingsDTO caseDossierGridSettings)
        {
            SavedSearchId = savedSearchId;
            MainGridSettings = mainGridSettings;
            CaseDossierGridSettings = caseDossierGridSettings;
        }

    }
    
}
