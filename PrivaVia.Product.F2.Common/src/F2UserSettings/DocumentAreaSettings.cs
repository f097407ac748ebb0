/*
 * Preview settings whose constructor runs the base defaults first and then replaces the width with
 * the document-area default of 350.
 */
namespace PrivaVia.Product.F2.Common.F2UserSettings
{
    public class DocumentAreaSettings : NoResultTypePreviewSettings
    {
        public DocumentAreaSettings()
        {
            PreviewWidth = F2UserSettingsDefaultSizes.DocumentAreaWidth;
        }
    }
}
