/*
 * Holds preview pane settings in memory, taken either from the shared defaults or copied from a
 * stored preview settings row.
 */
using PrivaVia.Windows;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
    public class NoResultTypePreviewSettings
    {
        public bool PreviewVisible { get; set; }

        public PrivaViaOrientation PreviewOrientation { get; set; }

        public int PreviewWidth { get; set; }

        /// <summary>
        /// True when the width is zero. The copy constructor produces this whenever the stored row
        /// holds zero, while the default constructor sets 1000.
        /// </summary>
        public bool PreviewWidthIsUnset => PreviewWidth == 0;

        public int PreviewHeight { get; set; }

        public NoResultTypePreviewSettings()
        {
            PreviewVisible = true;
            PreviewOrientation = PrivaViaOrientation.Horizontal;
            PreviewWidth = F2UserSettingsDefaultSizes.PreviewWidth;
            PreviewHeight = F2UserSettingsDefaultSizes.PreviewHeight;
        }

        /// <summary>
        /// The source must not be null, since its properties are read directly. No defaults are
        /// applied, so stored zeros stay zero.
        /// </summary>
        public NoResultTypePreviewSettings(F2UserSimplePreviewSettings f2UserSimplePreviewSettings)
        {
            PreviewVisible = f2UserSimplePreviewSettings.PreviewVisible;
            PreviewOrientation = f2UserSimplePreviewSettings.PreviewOrientation;
            PreviewWidth = f2UserSimplePreviewSettings.PreviewWidth;
            PreviewHeight = f2UserSimplePreviewSettings.PreviewHeight;
        }

    }
}
